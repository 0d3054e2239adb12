/*
 * Runs an on-screen test harness that downloads an asset bundle from a URL built from a typed file
 * name, loads a named texture from it synchronously or asynchronously, unloads it, and lists the
 * textures in memory with their runtime sizes. OnGUI redraws the buttons and text fields on each
 * GUI pass and starts the coroutines. Every method shares the single assetBundle and myTexture
 * fields and writes its progress to str, which the scroll view shows. A bundle must be downloaded
 * before a texture can be loaded, and unloading clears the bundle so that a new download can run.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FAssetBundleTest : MonoBehaviour {
	/// <summary>
	/// Rebuilt from f_name on every GUI pass, so the download buttons always use the name currently
	/// typed.
	/// </summary>
	private static string path;
	private AssetBundle assetBundle;
	private Texture myTexture;
	/// <summary>
	/// Shared size of every button and text field; the two left-hand buttons each take half of this
	/// width.
	/// </summary>
	private Vector2 buttonSize = new Vector2(400,100);
	private Vector2 scrollPosition = Vector2.zero;
	/// <summary>
	/// Log shown in the scroll view; most operations append to it, while Analyze and Clean replace
	/// it.
	/// </summary>
	private string str = string.Empty;
	private string f_name = string.Empty;
	private string textureName ="StreamTex";

	void OnGUI()
	{
		float width = Screen.width;
		float height = Screen.height; 

		if (GUI.Button(new Rect( 10f,10f , buttonSize.x*0.5f, buttonSize.y),"Test"))
		{
			Analyze(textureName);
		}

		if (GUI.Button(new Rect( buttonSize.x*0.5f+20f,10f , buttonSize.x*0.5f, buttonSize.y),"Clean"))
		{
			str = string.Empty;
			scrollPosition = Vector2.zero;
			OnGUI();
		}

		// The content rect is fixed at 10000 pixels tall, so a long log can be scrolled inside a
		// view that is half the screen high.
		Rect panelRect = new Rect (0, 0, width*0.3f, 10000); 
		scrollPosition = GUI.BeginScrollView(new Rect (5,buttonSize.y+10, width*0.3f+20, height*0.5f-10), scrollPosition, panelRect, false, false);
		GUI.Label(panelRect,str);
		GUI.EndScrollView();

		f_name = GUI.TextField(new Rect(width*0.5f-buttonSize.x*0.5f ,10f , buttonSize.x, buttonSize.y),f_name);
		textureName = GUI.TextField(new Rect(width*0.5f-buttonSize.x*0.5f , buttonSize.y+20, buttonSize.x, buttonSize.y),textureName);

		path =  AssetBundlesUtility.BuildBundleURL(f_name);

		// Right-hand buttons stack at y = n*buttonSize.y + 10*(n+1), so with a height of 100 the
		// third button (n=2) sits at 230.
		if(GUI.Button(new Rect(width-buttonSize.x-10,10,buttonSize.x,buttonSize.y),
		              "Download asset bundle (non-caching)"))
		{
			StartCoroutine(DownloadAssetBundle(path,textureName));
		}

		if(GUI.Button(new Rect(width-buttonSize.x-10,buttonSize.y*1+20,buttonSize.x,buttonSize.y),
		              "Download asset bundle (caching)"))
		{
			StartCoroutine(DownloadAssetBundle_Cache(path,0,textureName));
		}

		if(GUI.Button(new Rect(width-buttonSize.x-10,buttonSize.y*2+30,buttonSize.x,buttonSize.y),
		              "Load texture"))
		{
			LoadAsset(textureName);
		}
	
		if(GUI.Button(new Rect(width-buttonSize.x-10,buttonSize.y*3+40,buttonSize.x,buttonSize.y),
		              "Load texture (Async)"))
		{
			StartCoroutine(LoadAsset_Async(textureName));
		}

		if(GUI.Button(new Rect(width-buttonSize.x-10,buttonSize.y*4+50,buttonSize.x,buttonSize.y),
		              "Unload asset bundle"))
		{
			UnloadAssetBundle(true);
		}
	}
	
	/// <summary>
	/// Downloads only when no bundle is held; otherwise it just logs that one already exists.
	/// </summary>
	IEnumerator DownloadAssetBundle(string BundleURL,string assetName) {
		
		if(assetBundle==null)
		{
			str += "URL:'" + BundleURL + "'";
			using(WWW www = new WWW(BundleURL)) 
			{
				yield return www;
				if (www.error != null)
				{
					throw new Exception("WWW download had an error:" + www.error);
				}
				assetBundle = www.assetBundle;

				if (assetBundle == null)
				{
					str += "\nERROR: Download asset bundle failed";
				}
				else
				{
					int assetBundleSize = Profiler.GetRuntimeMemorySize(assetBundle);
					str += "\nAsset bundle was downloaded [" + assetBundleSize + " Bytes]";
				}
			}
		}
		else
		{
			str += "\nAsset bundle has already been downloaded";
		}
	}
	
	/// <summary>
	/// Follows the same flow as DownloadAssetBundle, but goes through Unity's cache keyed by URL
	/// and version; the button passes version 0.
	/// </summary>
	IEnumerator DownloadAssetBundle_Cache(string BundleURL, int version,string AssetName) {
		
		if(assetBundle==null)
		{
			// wait for caching system to be ready
			while (!Caching.ready)
			{
				// While it waits, this overwrites str instead of appending, so earlier log text is
				// lost.
				str="Caching isn't ready";
				yield return null;
			}
			
			using(WWW www = WWW.LoadFromCacheOrDownload(BundleURL, version)) 
			{
				yield return www;
				if (www.error != null)
				{
					throw new Exception("WWW download had an error:" + www.error);
				}
				assetBundle = www.assetBundle;
				
				if (assetBundle == null)
				{
					str += "\nERROR: Download asset bundle (caching) failed";
				}
				else
				{
					int assetBundleSize = Profiler.GetRuntimeMemorySize(assetBundle);
					str += "\nAsset bundle (caching) was downloaded [" + assetBundleSize + " Bytes]";
				}
			}
		}
		else
		{
			str += "\nAsset bundle has already been downloaded";
		}
	}
		
	/// <summary>
	/// The result is cast to Texture, so a missing asset and an asset of another type both come
	/// back as null and are logged as failures.
	/// </summary>
	void LoadAsset(string assetName) {
		if (assetBundle != null) {
			myTexture = assetBundle.Load(assetName) as Texture;

			if (myTexture == null)
			{
				str += "\nERROR: loading '" + assetName + "' failed";
			}
			else
			{
				str += "\n'" + assetName + "' was loaded";
			}
		} else {
			str += "\nAsset bundle has not been downloaded";
		}
	}
	
	IEnumerator LoadAsset_Async(string assetName) {
		if (assetBundle != null) {
			
			// Only Texture-typed assets are requested; yielding the request resumes the coroutine
			// once loading has finished.
			AssetBundleRequest request = assetBundle.LoadAsync(assetName, typeof(Texture));
			yield return request;
			myTexture = request.asset as Texture;

			if (myTexture == null)
			{
				str += "\nERROR: async loading '" + assetName + "' failed";
			}
			else
			{
				str += "\n'" + assetName + "' was loaded (async)";
			}
			
		} else {
			str += "\nAsset bundle has not been downloaded";
		}
	}
	
	/// <summary>
	/// With true, objects already loaded from the bundle are destroyed too; the fields are then
	/// cleared so that either download button works again.
	/// </summary>
	void UnloadAssetBundle(bool allObjects) {
		if (assetBundle != null) {
			assetBundle.Unload(allObjects);
			assetBundle = null;
			myTexture = null;
			System.GC.Collect();
			str += "UnloadAssetBundle() was executed";
		}
	}

	void Analyze(string textureName)
	{
		// Covers every Texture in memory, not only those in the scene; names matching the text
		// field get stars, so their sizes can be compared before and after loading.
		Texture[] textures = Resources.FindObjectsOfTypeAll(typeof(Texture)) as Texture[];
		
		str = "#textures: " + textures.Length + "\n";
		
		foreach (Texture texture in textures)
		{
			if(texture.name == textureName)
			{
				str += "* * * '" + texture.name + "' using: " + Profiler.GetRuntimeMemorySize(texture) + "Bytes\n";
			}
			else
			{
				str += "'" + texture.name + "' using: " + Profiler.GetRuntimeMemorySize(texture) + "Bytes\n";
			}
		}
		OnGUI();
	}
}
