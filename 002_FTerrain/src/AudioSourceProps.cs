using UnityEngine;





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
	/// are not seen. doppler defaults to 0 and wVolume to 1.
	/// </summary>
	public AudioSourceProps(FSound sound, Vector3 position, FAudioLayer layer, float doppler = 0f, float wVolume = 1f) {
		this.sound = sound;
		this.clip = sound.clip;
		this.pitch = sound.pitch;
		this.position = position;
		this.audioLayer = layer;
		this.doppler = doppler;
		this.wVolume = wVolume;
	}
}
