/*
 * Maps weapon actions to sounds on an FGeneralSoundEmitter. Fire, reload, switch and out-of-ammo
 * each play their FSound, logging an error with this object as context when no emitter is set. An
 * optional barrel-roll AudioSource is registered on Start, deregistered on OnDestroy and toggled
 * by BarrelRoll.
 */
using UnityEngine;

public class FWeaponSoundController : MonoBehaviour {

	public FGeneralSoundEmitter soundEmitter;

	public FSound fireClip;
	public FSound reloadClip;
	public FSound switchClip;
	public FSound outofAmmoClip;
	public AudioSource barrelRollSource;
	public FAudioLayer barrelRollLayer = FAudioLayer.Effects;

	public FWeaponSoundController() {
	}

	private void Start() {
		// Registering puts the barrel-roll source under its audio layer's control.
		if(this.barrelRollSource != null) {
			FMainAudioController.RegisterAudioSource(this.barrelRollLayer, this.barrelRollSource);
		}
	}

	private void OnDestroy() {
		if(this.barrelRollSource != null) {
			FMainAudioController.DeRegisterAudioSource(this.barrelRollLayer, this.barrelRollSource);
		}
	}

	public void Fire() {
		if(this.soundEmitter != null) {
			this.soundEmitter.Play(this.fireClip);
		} else {
			Debug.LogError("soundEmitter == null", this.gameObject);
		}
	}

	public void Reload() {
		if(this.soundEmitter != null) {
			this.soundEmitter.Play(this.reloadClip);
		} else {
			Debug.LogError("soundEmitter == null", this.gameObject);
		}
	}

	public void SwitchClip() {
		if(this.soundEmitter != null) {
			this.soundEmitter.Play(this.switchClip);
		} else {
			Debug.LogError("soundEmitter == null", this.gameObject);
		}
	}
	
	/// <summary>
	/// Volume is read from the layer only on start; repeated calls with the same state do nothing.
	/// </summary>
	public void BarrelRoll(bool state) {
		if(this.barrelRollSource != null) {
			if(state) {
				if(!this.barrelRollSource.isPlaying) {
					this.barrelRollSource.volume = FMainAudioController.GetLayerPrototype (this.barrelRollLayer).GetVolume();
					this.barrelRollSource.Play();
				}
			} else {
				if(this.barrelRollSource.isPlaying) {
					this.barrelRollSource.Stop();
				}
			}
		}
	}

	/// <summary>
	/// Empty: a denied reload plays no sound.
	/// </summary>
	public void DenyReload() {
	}

	public void OutOfAmmo() {
		if(this.soundEmitter != null) {
			// Skipped while the emitter is already sounding, so repeated empty triggers don't
			// stack or cut off another sound.
			if(!this.soundEmitter.audio.isPlaying)
			this.soundEmitter.Play(this.outofAmmoClip);
		} else {
			Debug.LogError("soundEmitter == null", this.gameObject);
		}
	}
}
