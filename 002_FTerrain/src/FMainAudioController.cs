using UnityEngine;



public enum FAudioLayer {
	Effects,
	Voice,
	Interface,
	Music,
	BackgroundMusic,
	Ambience,
	VehicleEngineA,
	VehicleEngineB,
	VehicleEffects,
	VehicleScraping,
    Nothing,
    UI
}



public struct AudioSourceProps {
	public FSound sound;
	public AudioClip clip;
	public float pitch;
	public Vector3 position;
	public FAudioLayer audioLayer;
	
	public float doppler;
	
	public float wVolume;
	
	/// <summary>
	/// clip and pitch are copied from the sound when this is built, so later pitch changes to it
	/// are not seen. wVolume defaults to 1.
	/// </summary>
	public AudioSourceProps(FSound sound, Vector3 position, FAudioLayer layer, float doppler, float wVolume = 1f) {
		this.sound = sound;
		this.clip = sound.clip;
		this.pitch = sound.pitch;
		this.position = position;
		this.audioLayer = layer;
		this.doppler = doppler;
		this.wVolume = wVolume;
	}
}
