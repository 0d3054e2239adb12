/*
 * Displays a loading screen that turns wheel transforms every frame and cycles game tips with
 * fades. ShowPanel sets loading and starts the LoadingAnimation coroutine by name, and its loop
 * ends when HidePanel clears the flag and stops the coroutines. ShowTip fades the current tip out,
 * fetches the next tip from MainController.tips, fades it in, and schedules the next one after
 * tipDisplayTime; tipShowLock keeps two fades from overlapping.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Serializable so each wheel's transform and speed can be set in the inspector; rotSpeed is in
/// degrees per second.
/// </summary>
[System.Serializable]
public class LoadingWheelsInfo {
	public Transform wheelTransform;
	public float rotSpeed;
}

public class FGUILoadingPanel : FGUIBasePanel {
	public LoadingWheelsInfo[] wheelsInfo;
	
	public float tipDisplayTime;
	
	public dfControl 	tipsPanel;
	public dfLabel 		tipText;
	public dfLabel 		tipTitle;
	public bool simpleAnimation = false;
	
	bool loading = false;
	bool tipDisplayed;
	float nextTipDisplayTime;
	
	FGameTip actualTip;
	
	Vector3 wRot;
	
	/// <summary>
	/// Held from the start to the end of ShowTip, and released by HidePanel when a fade is stopped
	/// midway.
	/// </summary>
	bool tipShowLock;
	
	public override void ShowPanel ()
	{
		base.ShowPanel ();
		
		loading = true;
		
		StartCoroutine("LoadingAnimation");
	}
	
	public override void HidePanel ()
	{
		base.HidePanel ();
		
		loading = false;
		
		StopCoroutine("LoadingAnimation");
		
		if(tipsPanel!=null) {
			StopCoroutine("ShowTip");
			tipsPanel.Opacity = 0f;
			tipShowLock = false;
		}
	}
	
	public  IEnumerator LoadingAnimation() {
		
		Vector3 axisVector = Vector3.zero;
		axisVector.z = 1f;
		
		if(tipsPanel!=null) {
			
			// The first tip starts at once; the loop's time check may start ShowTip again, but the
			// lock makes that call return immediately.
			StartCoroutine("ShowTip");
		}
		
		while (loading) {
			
			for(int i=0; i<wheelsInfo.Length; i++)
			{
				// Full mode rotates about the wheel's own position; simple mode adds to the local
				// Euler Z angle. Example: rotSpeed 180 at deltaTime 0.02 gives 3.6 degrees this
				// frame.
				if(simpleAnimation == false) {
					wheelsInfo[i].wheelTransform.RotateAround(wheelsInfo[i].wheelTransform.position, wheelsInfo[i].wheelTransform.InverseTransformDirection( axisVector ), wheelsInfo[i].rotSpeed * Time.deltaTime);
				}
				else {
						wRot = wheelsInfo[i].wheelTransform.localEulerAngles;
						wRot += (axisVector * (wheelsInfo[i].rotSpeed * Time.deltaTime) );
						wheelsInfo[i].wheelTransform.localEulerAngles = wRot;
				}
			}
			
			if(tipsPanel!=null) {
				
				if(Time.time > nextTipDisplayTime) {
					if(tipShowLock == false) {
						
						StartCoroutine("ShowTip");
					}
				}
			}
			
			yield return null;
		}
		
		yield break;
	}
	
	public  IEnumerator ShowTip() {
		
		if(tipShowLock) {yield break;}
		tipShowLock = true;
		
		if(tipDisplayed) {
			
			// Opacity falls by one per second, so a full fade-out takes about one second, as does
			// the fade-in below.
			while(tipsPanel.Opacity>0f) {
				
				tipsPanel.Opacity -= 1f * Time.deltaTime;
				yield return null;
			}
			
			tipDisplayed = false;
		}
		
		actualTip = MainController.tips.GetNextTip();
		
		tipText.Text = actualTip.text;
		tipTitle.Text = actualTip.name;
		
		while(tipsPanel.Opacity<1f) {
			
			tipsPanel.Opacity += 1f * Time.deltaTime;
			yield return null;
		}
		
		actualTip.Displayed();
		
		tipDisplayed = true;
		
		// The next tip is timed from the end of this fade-in, not from its start.
		nextTipDisplayTime = Time.time + tipDisplayTime;
		tipShowLock = false;
	}
}
