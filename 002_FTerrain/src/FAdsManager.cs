/*
 * Loads one interstitial ad by trying each configured platform in turn, then shows it on request.
 * LoadAds starts the SelectAd coroutine, which subscribes InterstitialResult to a platform's
 * result event, starts that platform's LoadInterstitial and waits frame by frame for the answer.
 * The first success keeps that platform as currentAdPlatform and calls AdLoaded; a failure moves
 * on to the next enabled platform. AdLoaded and AdsFailedToLoad both call loadAdsDelegate, so the
 * caller hears back either way. ShowInterstitialAd needs loaded to be true and then clears it, so
 * every ad shown needs a fresh load.
 */
using UnityEngine;
using System.Collections;

public class FAdsManager : MonoBehaviour
{
	
	/// <summary>
	/// Set in Awake, and cleared in OnDestroy only if it still points to this object.
	/// </summary>
	public  static FAdsManager instance;


	public enum FAdPlatform
	{
		None,
		DorveLin,
		iAd,
		Charboost,
		AdMob,	
		TapJoy,
		
	};

	public bool disableAfterFirstInApp; 

	public FAdPlatformBase[] adPlatforms;

	public  bool goodFellow;
	
	public  bool adDisplayed;

	public  bool loading;

	public  bool loaded;


	public float maxPlatformWaitTime = 2.5f;

		
	protected FAdPlatformBase currentAdPlatform;

	public System.Action actualInterstitialDelegate;

	public System.Action loadAdsDelegate;


	/// <summary>
	/// The lock stays true while SelectAd waits for a platform's answer; InterstitialResult stores
	/// that answer in interstitialResult and then clears the lock.
	/// </summary>
	bool interstitialResult;

	bool interstitialResultLock;

	// Use this for initialization
	public void Awake( ) 
	{
		instance=this;

		if (adPlatforms == null || adPlatforms.Length == 0) {
			// Used only when no platforms were assigned; the children's order becomes the order in
			// which SelectAd tries them.
			adPlatforms = gameObject.GetComponentsInChildren<FAdPlatformBase> ();				//Get all Ad plataforms 
		}
		
	}

	public void OnDestroy( ) 
	{
		if (instance == this) {
						instance = null;		
				}
	}


	public bool LoadAds(System.Action loadDel=null)
	{
		if (loading) {
						return false;
				}
		
		// An ad is already held, so no new load starts; the new delegate is reached through
		// AdLoaded after a 0.1 delay.
		if (loaded) {
			
			loadAdsDelegate=loadDel;
			FMonoTools.FInvoke(AdLoaded,.1f);
			return true;
		}

		loading=true;   
		loadAdsDelegate=loadDel;

		if (disableAfterFirstInApp) {
			
			if ( FInAppStore.instance.HasPurchasedOneItem()){
				
				Debug.Log("GOod Fellow");
				goodFellow= true;
				return false;
			}
		
		}

		if (adDisplayed) {
				loading=false;   
				return true;
			}
	

		StartCoroutine(SelectAd ());
		return true;
	}

	public IEnumerator SelectAd ()
	{
		
		// Intentamos mostrar anuncios por cada ad plataform. 
		
		if (adPlatforms != null) {
				for (int i= 0; i< adPlatforms.Length; i++) {
					
					Debug.Log ("FAdsManager SelectAndShowAd processing "+adPlatforms[i].name);
					
					// wait until interstitial is loaded

					if (!adPlatforms[i].disabled)
					{					
						interstitialResultLock=true;
						interstitialResult=false;
						currentAdPlatform=adPlatforms[i];
						// Removing the handler first keeps it from being attached twice if an
						// earlier attempt left it subscribed.
						currentAdPlatform.onInterstitialResult -= InterstitialResult;
						currentAdPlatform.onInterstitialResult += InterstitialResult;
						StartCoroutine( currentAdPlatform.LoadInterstitial());
						
						while ( interstitialResultLock  ) {
							
							
							yield return null;							
						}
						// Example: with platforms A disabled, B failing and C succeeding, A is
						// skipped, B's false result moves the loop on, and C ends the loop here.
						if (interstitialResult) {							
							Debug.Log ("FAdsManager SelectAd AD FOUND for platform " + adPlatforms[i].name);
							loading=false;
							loaded=true;
							
							

							AdLoaded();
							
							yield break;
						} else {
																
							
							// Only the last index reports failure here, and clearing loading keeps
							// the check after the loop from reporting it a second time.
							if (i== adPlatforms.Length -1) {
								loading=false;																
								AdsFailedToLoad();
							}
						}
						
					}else
					{
						Debug.Log("FAdsManager SelectAndShowAd  "+adPlatforms[i].name + " DISABLED");
					}
					
				}
			}

		// Reached with loading still set when the array is null or every platform is disabled.
		if (loading) {
			loading=false;
			AdsFailedToLoad();
		}

	}

	public void AdLoaded()
	{
		Debug.Log("FAdsManager AdLoaded ");
		if (currentAdPlatform!=null) {
			Debug.Log("FAdsManager AdLoaded   for platform  "+currentAdPlatform.name);
		} else {
			Debug.Log("FAdsManager AdLoaded BUT no currentAdPlatform selected ?");
		}

		if (loadAdsDelegate != null) {
						loadAdsDelegate();
				}
	}

	public void AdsFailedToLoad()
	{
		Debug.Log("FAdsManager AdsFailedToLoad");
		loading=false;
		loaded=false;
		if (loadAdsDelegate != null) {
			loadAdsDelegate();
		}
	}

	public bool ShowInterstitialAd(System.Action del=null)
	{
		if (currentAdPlatform == null) {
			
			Debug.LogError("FAdsManager ShowInterstitialAd  but no current ad platform selected");
			return false;

		}

		if (goodFellow) {
			Debug.Log("Good Fellow, doesnt deserve ads");
				return false;	
		}

		if (!loaded) {
			
			Debug.Log("ShowInterstitial Add called, but we have not ads to show");
			return false;	

		}

		if (del != null) {
				// A null argument keeps the delegate from an earlier call.
				actualInterstitialDelegate=del;
		}

		currentAdPlatform.ShowInterstitial();
		loaded=false;

		return true;

	}

	public void InterstitialResult(bool st)
	{

		if ( currentAdPlatform != null ) {
			// Unsubscribes after the first answer, so later results from this platform don't
			// change the stored result.
			currentAdPlatform.onInterstitialResult -= InterstitialResult;
				}

		interstitialResult=st;
		interstitialResultLock=false;
	}
}
