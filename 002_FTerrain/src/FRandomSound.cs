/*
 * Plays a randomly chosen FSound at this object's position. The clip is loaded by name from a
 * resource library, found in Awake and defaulting to "General Sound Library". Each play adds the
 * sound to playingSounds, increments playingCount and schedules Unload after the clip's length.
 * Unload releases every loaded clip only when the count drops to zero. Until then isPlaying stays
 * set, and one_sound_at_once blocks new plays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FRandomSound : MonoBehaviour {

	public FSound[] soundArray;
	public string wantedLibraryName;
	public FResourceLibrary resourceLibrary;
	
	public bool one_sound_at_once;
	private bool isPlaying;

	private FSound tmpSound;
	private List<FSound> playingSounds = new List<FSound>();
	private int playingCount;
	
	public FRandomSound() {
	}

	private void Awake() {
		if(string.IsNullOrEmpty(this.wantedLibraryName)) {
			this.wantedLibraryName = "General Sound Library";
		}
		this.Setup();
	}

	private void Setup() {
		this.resourceLibrary = FResourceLibraryMono.GetLibraryByName(this.wantedLibraryName);
	}

	public virtual void Play(GameObject obj) {
		// Trigger colliders make no sound; obj is expected to carry a Collider.
		Collider collider = (Collider)obj.GetComponent( typeof(Collider) );
		if(collider.isTrigger) {
			return;
		}
		
		if(string.IsNullOrEmpty(this.resourceLibrary.libraryName)) {
			Debug.LogError("FRANDOMSOUND!!! ATTENZIONE -- La libreria dei suoni non è stata caricata correttamente!!");
			return;
		}
		
		if(this.one_sound_at_once && this.isPlaying) {
			return;
		}
		
		this.isPlaying = true;

		// The integer overload excludes the upper bound, so num runs from 0 to Length minus 1.
		int num = UnityEngine.Random.Range(0, this.soundArray.Length);
		this.tmpSound = this.soundArray[num];

		// The clip is loaded onto the shared array entry itself, and Unload later clears it there.
		this.tmpSound.clip = this.resourceLibrary.Load(this.tmpSound.name) as AudioClip;
		this.playingSounds.Add(this.tmpSound);
		this.playingCount++;
		
		FMainAudioController.PlayClipAtPositionWithCustomProperties(new AudioSourceProps(this.tmpSound, gameObject.transform.position, FAudioLayer.Effects, 0, 1));

		// Unload is scheduled for the clip length, so isPlaying stays set until the last
		// overlapping play's Unload.
		Invoke("Unload", this.tmpSound.clip.length);
	}

	public virtual void Play() {
		if(string.IsNullOrEmpty(this.resourceLibrary.libraryName)) {
			Debug.LogError("FRANDOMSOUND!!! ATTENZIONE -- La libreria dei suoni non è stata caricata correttamente!!");
			return;
		}
		
		if(this.one_sound_at_once && this.isPlaying) {
			return;
		}
		
		this.isPlaying = true;

		int num = UnityEngine.Random.Range(0, this.soundArray.Length);
		this.tmpSound = this.soundArray[num];

		this.tmpSound.clip = this.resourceLibrary.Load(this.tmpSound.name) as AudioClip;
		this.playingSounds.Add(this.tmpSound);
		this.playingCount++;

		FMainAudioController.PlayClipAtPositionWithCustomProperties(new AudioSourceProps(this.tmpSound, gameObject.transform.position, FAudioLayer.Effects, 0, 1));

		Invoke("Unload", this.tmpSound.clip.length);
	}

	public virtual void OnDisable() {
		// Releases every clip still loaded, however many plays overlap; their timed Unloads go too.
		CancelInvoke("Unload");
		// Clamping lets the single Unload below bring the count to zero and release everything.
		// For example, 3 becomes 1 and then 0. With nothing playing, isPlaying is false and Unload
		// does nothing.
		this.playingCount = Math.Min(this.playingCount, 1);
		this.Unload();
	}

	/// <summary>
	/// Each call retires one play. Clips are nulled and unloaded by name only on the last call,
	/// after which isPlaying is cleared so one_sound_at_once allows new plays.
	/// </summary>
	public virtual void Unload() {
		if(this.isPlaying) {
			this.playingCount--;
			if(this.playingCount > 0) {
				return;
			}
			this.isPlaying = false;
			foreach(FSound sound in this.playingSounds) {
				sound.clip = null;
				this.resourceLibrary.Unload(sound.name);
			}
			this.playingSounds.Clear();
			this.tmpSound = null;
		}
	}
}
