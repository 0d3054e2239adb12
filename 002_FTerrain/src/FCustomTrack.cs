/*
 * Holds one layered ambient track's clip, fade rate, base volume and computed fade target.
 */
using System;
using UnityEngine;

[Serializable]
public class FCustomTrack {

	public string name;
	public AudioClip clip;
	public float FadeTime;
	public float volume;
	[HideInInspector]
	public float destinationVolume;

	public FCustomTrack() {
	}
}
