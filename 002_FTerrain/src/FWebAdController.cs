/*
 * Loads a banner image from the first entry of the game database's ad list into a web sprite, then
 * reports to the menu GUI controller on download or after a timeout. A loading flag blocks
 * overlapping loads, and an ad-info update from the database cancels the running timeout coroutine
 * and starts a new load. Clicking opens the entry's link.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FWebAdController : MonoBehaviour {

	public Vector2 bannerSize;
	public string adUrl = "http://www.adserver.example/tests/bannerTest2.jpg";
	public string onClickUrl = "http://www.adserver.example";
	public dfWebSprite adSprite;
	public float timeoutTime;

	private float timeoutTimeEnd;

	public FGameGUIControllerMenu guiController;

	private float minExposureTime;
	private float minExposureTimeEnd;


	private bool loading;

	private List<DBAdInfo> adInfoList;

	void Start () {
		FGameDB.onAdInfoUpdate += LoadAdNow;
		LoadAd();

		minExposureTimeEnd = Time.time + minExposureTime;
	}


	void OnDestroy()
	{
		FGameDB.onAdInfoUpdate -= LoadAdNow;
	}

	public void LoadAdNow()
	{
		StopAllCoroutines();
		loading = false;
		LoadAd();
	}

	public void LoadAd()
	{
		if(loading)
		{
			return;
		}

		loading = true;
		adInfoList = FGameDB.AdInfoList;
		// With an empty list no image is requested, but the timeout still runs and AdLoaded is
		// called once it expires.
		if(adInfoList.Count > 0)
		{
			adUrl = adInfoList[0].imageURL;
			onClickUrl = adInfoList[0].linkURL;
			adSprite.URL = adUrl;
			adSprite.LoadImage();

		}
		timeoutTimeEnd = Time.time + timeoutTime;
		StartCoroutine(TimeoutCheck());

	}

	public void Timeout()
	{
		loading = false;
		guiController.AdLoaded();
	}

	public IEnumerator TimeoutCheck()
	{
		// The loop ends on the deadline or as soon as loading is cleared, and Timeout runs in
		// either case.
		while( loading && Time.time < timeoutTimeEnd ){
			yield return null;
		}

		Timeout();

		yield break;
	}

	public void OnDownloadComplete()
	{	
		Debug.Log("OnDownloadComplete");
		loading = false;
		guiController.AdLoaded();

	}

	public void OnClick()
	{
		Debug.Log("OnClick");
		Application.OpenURL(onClickUrl);
	}



}
