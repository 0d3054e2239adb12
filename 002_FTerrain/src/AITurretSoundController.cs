/*
 * Drives a turret's sounds through one FGeneralSoundEmitter. Engage, disengage and death sounds
 * are one-shot plays. The idle and warning sounds each run in a coroutine that loops once per
 * frame until its stop flag is set. Those loops end on the frame after StopIdleSound or
 * StopWarnSound sets the flag. The warning coroutine fades the emitter's volume toward its default
 * and, for a non-looping warning, repeats it at an interval that shrinks from minWarnRatio toward
 * maxWarnRatio. OnDestroy stops every coroutine still running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AITurretSoundController : MonoBehaviour {
	/// <summary>
	/// Starting interval in seconds between non-looping warning plays; maxWarnRatio below is the
	/// interval it ends at.
	/// </summary>
	public float minWarnRatio = 0.5f;
	public float maxWarnRatio = 0.2f;
	public float idleDelay = 1.0f;
	
	public FSound disableSound;
	public FSound warnSound;
	public FSound idleSound;
	public FSound engageSound;
	public FSound disengageSound;
	
	public FGeneralSoundEmitter soundEmitter;
	
	protected float nextIdleSound = 0.0f;
	protected bool stopIdleSound = false;
	protected float warnRatio = 0.0f;
	protected float nextWarnTime = 0.0f;
	protected bool stopFadeIn = false;
	
	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor; it fills the emitter
	/// from the same GameObject if none was assigned.
	/// </summary>
	void Reset () {
		if ( soundEmitter == null ) {
			soundEmitter = gameObject.GetComponent<FGeneralSoundEmitter>();
		}
	}
	
	void OnDestroy (){
		StopAllCoroutines();
	}
	
	IEnumerator IdleSound () {
		
		while ( soundEmitter != null && !stopIdleSound ) {
			if ( Time.time >= nextIdleSound ) {
				// Scheduling from the current time means the idle sound starts again every
				// idleDelay seconds.
				nextIdleSound = Time.time + idleDelay;
				soundEmitter.Play(idleSound);
			}
			
			yield return null;
		}
		// Reached after StopIdleSound sets the flag, so the last idle sound is cut off.
		soundEmitter.Stop();
	}

	public void StartIdleSound () {
		if ( soundEmitter != null && idleSound != null ) {
			stopIdleSound = false;
			StartCoroutine(IdleSound());
		}
	}
	
	public void StopIdleSound () {
		if ( soundEmitter != null ) {
			stopIdleSound = true;
		}
	}
	
	IEnumerator FadeInWarnSound (float maxDuration) {
		while ( !stopFadeIn && soundEmitter != null ) {
			
			if ( Mathf.Abs(soundEmitter.audioSource.volume - soundEmitter.default_vol) > float.Epsilon ) {
				// Both fades advance by Time.deltaTime / maxDuration per frame, so a full 0-to-1
				// volume fade takes maxDuration seconds.
				soundEmitter.audioSource.volume = Mathf.MoveTowards(soundEmitter.audioSource.volume, soundEmitter.default_vol, Time.deltaTime / maxDuration);
			}
			
			if ( !warnSound.loop ) {
				// Example: minWarnRatio 0.5, maxWarnRatio 0.2 and maxDuration 2 give 0.5 per
				// second, so the interval falls from 0.5 to 0.2 in 0.6 seconds and then stays
				// there.
				warnRatio = Mathf.MoveTowards(warnRatio, maxWarnRatio, Time.deltaTime / maxDuration);
				if ( Time.time >= nextWarnTime ) {
					nextWarnTime = Time.time + warnRatio;
					soundEmitter.Play(warnSound);
				}
			}
			
			yield return null;
		}
	}
	
	public void StartWarnSound (float maxDuration) {
		if ( maxDuration > 0.0f && warnSound != null && soundEmitter != null ) {
			// A looping warning is started once here; a non-looping one is replayed by the
			// coroutine starting at minWarnRatio.
			if ( warnSound.loop ) {
				soundEmitter.Play(warnSound);
			} else {
				warnRatio = minWarnRatio;
			}
			stopFadeIn = false;
			
			StartCoroutine(FadeInWarnSound(maxDuration));
		}
	}
	
	public void StopWarnSound () {
		if ( soundEmitter != null ) {
			soundEmitter.Stop();
			stopFadeIn = true;
		}
	}
	
	public void PlayEngageSound () {
		if ( engageSound != null && soundEmitter != null ) {
			soundEmitter.Play(engageSound);
		}
	}
	
	public void PlayDisengageSound () {
		if ( disengageSound != null && soundEmitter != null ) {
			soundEmitter.Play(disengageSound);
		}
	}
	
	public void PlayDeathSound () {
		if ( disableSound != null && soundEmitter != null ) {
			soundEmitter.Play(disableSound);
		}
	}
}
