/*
 * Serializable description of one sound and how to set up an AudioSource for it: clip, volume,
 * fixed or random pitch, rolloff, doppler and spread. ApplySettingsToAudioSource copies these onto
 * a source. Rolloff, doppler and spread are applied only when enabled.
 */
using System;
using UnityEngine;

[Serializable]
public class FSound {

	public string name;
	public AudioClip clip;
	public float volume = 1f;
	public float pitch = 1f;
	public bool loop;
	public bool needs_FResLoad;
	public int refCount;
	public bool single_play_at_once;
	public bool needs_random_pitch;
	public float minpitch;
	public float maxpitch;

	public rolloff rolloffType;
	public enum rolloff {
		Linear,
		Logarithmic,
	}
	
	public float rolloffmindistance;
	public float rolloffmaxdistance;

	public bool customDoppler;
	public float dopplerLevel;
	public bool customSpread;
	public float spread;

	public FSound() {
		this.name = string.Empty;
		this.clip = null;
		this.loop = false;
		this.volume = 1f;
		this.pitch = 1f;
	}

	/// <summary>
	/// The float overload includes both ends; minpitch and maxpitch default to 0 here, so random
	/// pitch needs both set.
	/// </summary>
	public float GetRandomPitch() {
		return UnityEngine.Random.Range(this.minpitch, this.maxpitch);
	}

	public void ApplySettingsToAudioSource(AudioSource source) {
		// With both distances at 0, the source keeps its own rolloff mode and distances.
		if(this.rolloffmindistance != 0 || this.rolloffmaxdistance != 0) {
			if(this.rolloffType == FSound.rolloff.Linear) {
				source.rolloffMode = AudioRolloffMode.Linear;
			} else if(this.rolloffType == FSound.rolloff.Logarithmic) {
				source.rolloffMode = AudioRolloffMode.Logarithmic;
			} else {
				Debug.LogError("Unimplemented rolloff type: " + this.rolloffType);
			}
			
			source.minDistance = this.rolloffmindistance;
			source.maxDistance = this.rolloffmaxdistance;
		}

		// Volume and loop are not applied by this method.
		if(this.needs_random_pitch) {
			source.pitch = this.GetRandomPitch();
		} else {
			source.pitch = this.pitch;
		}

		if(this.customDoppler) {
			source.dopplerLevel = this.dopplerLevel;
		}
		if(this.customSpread) {
			source.spread = this.spread;
		}

		source.clip = this.clip;
	}
}
