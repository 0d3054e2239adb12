/*
 * Plays a random clip from the inherited sound array at a struck object's position, but only when
 * that object carries a bullet sound identifier.
 */
using System;
using UnityEngine;

public class FRandomBulletSound : FRandomSound {

	public FBulletSoundIdentifier sndIdent;

	public FRandomBulletSound() {
	}

	public void Play(GameObject other) {
		this.sndIdent = (FBulletSoundIdentifier)other.GetComponent(typeof(FBulletSoundIdentifier));
		if(this.sndIdent == null) {
			return;
		}
		// Bullets without player info also play; only bullets fired by the local player are
		// silent.
		if(this.sndIdent.bullet.PlayerInfo == null || !this.sndIdent.bullet.PlayerInfo.isLocal) {
			int num = UnityEngine.Random.Range(0, this.soundArray.Length);
			FMainAudioController.PlayClipAtPositionWithCustomProperties(new AudioSourceProps(this.soundArray[num], other.transform.position, FAudioLayer.Effects, 0f, 1f));
		}
	}
}
