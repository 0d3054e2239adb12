/*
 * Chooses and plays a collision sound from a per-material table, scaled by how hard the impact
 * was. Play throttles calls and turns the impact magnitude into an intensity from 0 to 1. It then
 * finds the material entry by id and plays the first sound whose range holds that intensity, once,
 * at the contact point on the Effects layer.
 */
using System;
using UnityEngine;



[Serializable]
public class FMaterialCollisionSound {
	public int materialType;
	public FCollisionSound[] sounds;	
	public FCollisionSound GetFromIntensity(float intensity)
	{
		for(int i = 0;i < sounds.Length;i++)
		{
			if(sounds[i].IsInRange(intensity)) {
				return sounds[i];
			}
		}
		return null;
	}
	
	
}
	
[Serializable]
public class FCollisionSound {
	public FSound sound;
	public Vector2 valueRange = new Vector2(0f, 1f);
	
	public float minVol = 0.1f;
	public float maxVol = 1f;
	
	public bool IsInRange(float vl) {
		// The lower bound is excluded: with range (0, 1) an intensity of exactly 0 matches
		// nothing.
		if (vl > valueRange.x && vl <= valueRange.y) {
			return true;	
		}
		return false;
	}
	public float GetVol(float vl) {
		float interval = maxVol - minVol;
		// With minVol 0.1, maxVol 1 and vl 0.5, ratio is 0.4 / 0.9 ≈ 0.444, and adding 0.1 gives
		// about 0.544, inside the clamp.
		float ratio = (vl - minVol) / interval;
		if (vl != 0f)
		{
			return Mathf.Clamp(ratio + minVol, minVol, maxVol);
		}
		else
		{
			return 0f;
		}
	}
}


public class FCollisionSoundHandler : MonoBehaviour {
	
	public FMaterialCollisionSound[] materialSounds;
	
	public float minPlayInterval = 0.2f;
	
	float nextPlayTime = 0f;
	
	public float maxCollisionMagnitude = 20f;
	
	public float intensity_step = 0.0f;
	
	public bool printMag = false;
	
	public void Play (Vector3 position, float collisionMag, int matId = 0)
	{
		if (Time.time < nextPlayTime)
			return ;
		// The next allowed time is set before any lookup, so a call that finds no sound still
		// blocks others for minPlayInterval.
		nextPlayTime = Time.time + minPlayInterval;
		
		// A magnitude of 10 with maxCollisionMagnitude 20 gives 0.5; anything at or above 20 gives
		// 1.
		float intensity = Mathf.Clamp(collisionMag / maxCollisionMagnitude, 0f, 1f);
		
		FMaterialCollisionSound material = GetMaterial(matId);
		if (material != null)
		{
			FCollisionSound sound = material.GetFromIntensity(intensity);
			if (sound != null)
			{
				FMainAudioController.PlayClipAtPositionWithCustomProperties(new AudioSourceProps(sound.sound, position, FAudioLayer.Effects, 0f, sound.GetVol(intensity)));
			}
		}
	}
	
	public FMaterialCollisionSound GetMaterial(int id)
	{
		if(materialSounds != null) {
			for(int i = 0;i < materialSounds.Length;i++)	{
				if(materialSounds[i].materialType == id ) {
					return materialSounds[i];
				}
			}
		}
		return null;
	}
}
