using UnityEngine;
using System.Collections;

/// <summary>
/// One interstitial ad network for FAdsManager: LoadInterstitial asks the network for an ad and
/// waits until the subclass reports it through InterstitialSuccess or InterstitialFail, or until
/// FAdsManager.maxPlatformWaitTime has passed (then it counts as a failure). The result goes out
/// through onInterstitialResult.
/// </summary>
public class FAdPlatformBase : MonoBehaviour {
	public bool disabled = false;

	public event System.Action<bool> onInterstitialResult;

	bool initialized = false;
	bool waitingForResult = false;

	/// <summary>
	/// Editor default values; subclasses name themselves here.
	/// </summary>
	protected virtual void Reset() {
		disabled = false;
	}

	/// <summary>
	/// Runs once, before the first load.
	/// </summary>
	public virtual void CInitialize() {
		RegisterAdEvents();
		initialized = true;
	}

	protected virtual void OnDestroy() {
		if (initialized) {
			DeRegisterAdEvents();
			initialized = false;
		}
	}

	public virtual void RegisterAdEvents() {}

	public virtual void DeRegisterAdEvents() {}

	/// <summary>
	/// Asks the network for an ad; without a network there is none.
	/// </summary>
	public virtual void LoadPlatformInterstitial() {
		InterstitialFail();
	}

	public virtual void ShowInterstitial_Platform() {
		Debug.LogWarning("FAdPlatformBase " + name + ": no ad network to show an interstitial");
	}

	public IEnumerator LoadInterstitial() {
		if (!initialized) {
			CInitialize();
		}

		float maxWaitTime = FAdsManager.instance.maxPlatformWaitTime;
		float endTime = Time.realtimeSinceStartup + maxWaitTime;

		waitingForResult = true;
		LoadPlatformInterstitial();

		while (waitingForResult && Time.realtimeSinceStartup < endTime) {
			yield return null;
		}

		if (waitingForResult) {
			Debug.Log("FAdPlatformBase " + name + ": no interstitial answer within " + maxWaitTime + " s");
			InterstitialFail();
		}
	}

	public void ShowInterstitial() {
		ShowInterstitial_Platform();
	}

	public virtual void InterstitialLoadSuccess() {
		InterstitialSuccess();
	}

	protected void InterstitialSuccess() {
		waitingForResult = false;
		if (onInterstitialResult != null) {
			onInterstitialResult(true);
		}
	}

	protected void InterstitialFail() {
		waitingForResult = false;
		if (onInterstitialResult != null) {
			onInterstitialResult(false);
		}
	}
}
