/*
 * Switches between music clips one step up or down, only at the end of each clip's bar-length
 * window, driven by inspector flags. Start turns each track's bpm and beats into a window length.
 * Update marks a track changeable in the frame its window elapses and then restarts the window.
 * The pace coroutines wait for that frame on the current track before swapping the AudioSource's
 * clip. Setting start, paceup or pacedown triggers the matching action once and clears the flag.
 */
using UnityEngine;
using System;
using System.Collections;

[Serializable]
[RequireComponent(typeof(AudioSource))]
public class FInteractiveTrack {
    public AudioClip audio;
    public float bpm;
    public int beats;
    [HideInInspector]
    public float timing;
    [HideInInspector]
    public bool changeable;
    [HideInInspector]
    public float startTime;
}

public class FInteractiveMusic : MonoBehaviour {
	public FInteractiveTrack [] clips;
	public int actualClip=0;
	//! User input
	public bool paceup=false,pacedown=false;
	//! Used to start the system.
	[HideInInspector]
	public bool started=false;
	public bool start=false;
	void Start () { 
		for (int i=0;i<clips.Length;i++){
			// Seconds per beat times beats: 120 bpm and 8 beats give 0.5 × 8 = 4 seconds.
			clips[i].timing = 1f / ((float)clips[i].bpm/60f) * (float)clips[i].beats;	
		}
	}
	
	private void Play () {
		started = true;
		if (clips.Length > 0){ 
			GetComponent<AudioSource>().clip = clips[0].audio;
			actualClip = 0;
			GetComponent<AudioSource>().Play();
			clips[actualClip].startTime = Time.time;
		}
	}

	private void PaceUp(){
		if (actualClip+1 < clips.Length){
			StartCoroutine("TimingCheckUp");
		}
	}

	private IEnumerator TimingCheckUp(){
        Debug.Log("TIMING CHECK UP --- CALLED!!!!");
		while(!(clips[actualClip].changeable)){
			yield return null;
		}
		// Checked again after waiting, since another queued request may already have reached the
		// last track.
		if (actualClip+1 >= clips.Length) yield break;
		actualClip++;
		GetComponent<AudioSource>().Stop();
		GetComponent<AudioSource>().clip = clips[actualClip].audio;
		clips[actualClip].startTime = Time.time;
		GetComponent<AudioSource>().Play();
	}

	private IEnumerator TimingCheckDown(){
		if (actualClip!=0) {
			while(!(clips[actualClip].changeable)){
				yield return null;
			}
			// Checked again after waiting, since another queued request may already have reached
			// the first track.
			if (actualClip == 0) yield break;
			actualClip--;
			GetComponent<AudioSource>().Stop();
			GetComponent<AudioSource>().clip = clips[actualClip].audio;
			clips[actualClip].startTime = Time.time;
			GetComponent<AudioSource>().Play();
		}
	}

	private void PaceDown(){
		if (actualClip - 1 >= 0) {
			StartCoroutine("TimingCheckDown");

		}
	}


	private void Stop () {
		GetComponent<AudioSource>().Stop();
	}
	
	void Update () {
		//Is time to change clip yet?
		
		if (started) {
		for (int i=0; i<clips.Length; i++) {
			// changeable is true only in the frame a window elapses, because startTime is reset
			// right away, so a waiting coroutine switches at a window boundary.
			if (Time.time > clips[i].startTime+clips[i].timing){
				clips[i].changeable = true;
				clips[i].startTime = Time.time;
			} else {
				clips[i].changeable = false;
			}
		}
		}
		if (start) {
			Play ();
			start=false;
		}
		if (paceup) {
			PaceUp();
			paceup = false;
		}
		if (pacedown) {
			PaceDown();
			pacedown = false;
		}
	}

}
