/*
 * FNews stores one news item, which can be built empty, built from explicit values, or parsed from
 * a string split on '&'. Once its picture is downloaded it can write it to local storage as a JPG,
 * remember the path, and later delete the file. ToString renders all fields as one XML-like
 * element. FNewsSystem is a component whose Start and Update are empty.
 */
using System;
using System.IO;
using UnityEngine;

[Serializable]
public class FNews{
	public FNewsType newsType;
	public string title;
	public string mainContent;
	public int id;
	public int order;
	public string imageUrl;
	public string localImagePath;
	public FNewsLinkType linkType;
	public string externalUrl;
	public string scenario;
	public string gameMode;
	public string vehicle;
	public string buttonText;

	/// <summary>
	/// Every string starts empty rather than null, so string checks on a blank item see an empty
	/// value.
	/// </summary>
	public FNews(){
		newsType = FNewsType.Text;
		title = string.Empty;
		mainContent = string.Empty;
		id = 0;
		order = 0;
		imageUrl = string.Empty;
		linkType = FNewsLinkType.GameItem;
		externalUrl = string.Empty;
		scenario = string.Empty;
		gameMode = string.Empty;
		vehicle = string.Empty;
		buttonText = string.Empty;
		localImagePath = string.Empty;
	}

	public FNews(FNewsType _newsType,
				 string _title,
				 string _mainContent,
				 int _id,
				 int _order,
				 string _imageUrl,
				 FNewsLinkType _linkType,
				 string _externalUrl,
				 string _scenario,
				 string _gameMode,
				 string _vehicle,
				 string _buttonText,
	             string _localImagePath){
		newsType = _newsType;
		title = _title;
		mainContent = _mainContent;
		id = _id;
		order = _order;
		imageUrl = _imageUrl;
		linkType = _linkType;
		externalUrl = _externalUrl;
		scenario = _scenario;
		gameMode = _gameMode;
		vehicle = _vehicle;
		buttonText = _buttonText;
		localImagePath = _localImagePath;
	}

	/// <summary>
	/// Fields are read by position: type, title, content, id and image URL at 0–4, then link type
	/// through button text at 6–11, order at 12 and local path at 13. Index 5 is not read. Fewer
	/// than 14 parts throws, and a non-numeric type, id, link type or order throws in int.Parse.
	/// </summary>
	public FNews(string fullS){
		string[] s = fullS.Split ('&');
		if(s != null){
			newsType = (FNewsType)int.Parse(s[0]);
			title = s[1];
			mainContent = s[2];
			id = int.Parse(s[3]);
			imageUrl = s[4];
			linkType = (FNewsLinkType)int.Parse(s[6]);
			externalUrl = s[7];
			scenario = s[8];
			gameMode = s[9];
			vehicle = s[10];
			buttonText = s[11];
			order = int.Parse(s[12]);
			localImagePath = s[13];
		}
	}

	public void SaveImage(Texture2D img){
		byte[] bT = img.EncodeToJPG();
		// The file name comes from id, so id 7 gives persistentDataPath + "/NI_7", and items with
		// the same id overwrite each other's file.
		localImagePath = Application.persistentDataPath + "/NI_" + id;
		if(bT != null){
			System.IO.File.WriteAllBytes(localImagePath, bT);
		}
		else{
			// Clearing the path when encoding gives nothing leaves DeleteImage with nothing to
			// remove.
			localImagePath = string.Empty;
		}
	}

	public void DeleteImage(){
		if(!string.IsNullOrEmpty(localImagePath)){
			if(System.IO.File.Exists(localImagePath)){
				System.IO.File.Delete(localImagePath);
			}
			// The path is cleared even when the file was already gone.
			localImagePath = string.Empty;
		}
	}

	public override string ToString (){
		// Enum fields are written as their int values and mainContent becomes the element text.
		// order is written twice, as both o and s.
		string fN = "<n i=\"" + id + "\" o=\"" + order + "\" t=\"" + title + "\" tn=\"" + (int)newsType + "\" s=\"" + order +
					"\" gm=\"" + gameMode + "\" vh=\"" + vehicle + "\" iu=\"" + imageUrl + "\" tl=\"" + (int)linkType +
					"\" xu=\"" + externalUrl + "\" bt=\"" + buttonText + "\" lip=\"" + localImagePath + "\"> " + mainContent + " </n>";
		return fN;
	}
	
}

public class FNewsSystem : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
