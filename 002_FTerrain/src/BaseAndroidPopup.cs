/*
 * Base popup that reports a dialog result through ActionComplete; dismissal reports CLOSED, then
 * destroys the popup's GameObject.
 */
using UnityEngine;

public class BaseAndroidPopup : MonoBehaviour {

	public string title;
	public string  message;

	/// <summary>
	/// The empty default delegate lets the event fire with no subscribers.
	/// </summary>
	public event System.Action<AndroidDialogResult> ActionComplete = delegate {};

	public void onDismissed(string data) {
		ActionComplete (AndroidDialogResult.CLOSED);
		Destroy(this.gameObject);
	}


	protected void DispatchAction(AndroidDialogResult res) {
		ActionComplete (res);
	}


}
