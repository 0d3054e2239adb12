using UnityEngine;
using System.Collections;

public class FWeaponPointerSoundController : MonoBehaviour {

	public FWeaponPointerTarget pointer;
	public FGeneralSoundEmitter emitter;

	private bool eventsRegistered;
	
	public FSound lockingSound;
	public FSound lockedSound;
	public FSound targetlostSound;

	public float lockingmaxtime;
	public float stepTime;

	private GameObject thisObject;
	private float delaytime;
	private FWeaponPointerTargetStatus currentStatus;

	public FWeaponPointerSoundController() {
	}

	public void Awake() {
		// Awake subscribes right away, so a pointer must be assigned or present on this object.
		if(this.pointer == null) {
			this.pointer = (FWeaponPointerTarget)this.GetComponent( typeof(FWeaponPointerTarget) );
		}
		
		if(this.emitter == null) {
			this.emitter = (FGeneralSoundEmitter)this.GetComponent( typeof(FGeneralSoundEmitter) );
		}

		this.RegisterEvents();

		thisObject = gameObject;
	}

	public void OnDestroy() {
		this.DeRegisterEvents();
		
		StopAllCoroutines();
	}

	public void RegisterEvents() {
		if(this.eventsRegistered) {
			return;
		}
		
		this.pointer.onTargetStatusChanged += this.statusChanged;

		this.eventsRegistered = true;
	}

	public void DeRegisterEvents() {
		if(!this.eventsRegistered) {
			return;
		}
		
		this.pointer.onTargetStatusChanged -= this.statusChanged;

		this.eventsRegistered = false;
	}

	public void statusChanged(FWeaponPointerTargetStatus prevStatus, FWeaponPointerTargetStatus cs) {
		this.currentStatus = cs;

		if(currentStatus == FWeaponPointerTargetStatus.Locking) {
			// Each new Locking phase restarts the beep interval from lockingmaxtime.
			delaytime = lockingmaxtime;
			
			// Coroutines cannot start on an inactive object, so debug builds log the transition
			// instead.
			if(thisObject.activeInHierarchy) {
				StartCoroutine(locking());
			} else {
				if(Debug.isDebugBuild) {
					Debug.LogError("FWeaponPointerSoundController   statusChanged = prevStatus = "+prevStatus+"  current "+cs);
				}
			}
		}
		
		if(currentStatus == FWeaponPointerTargetStatus.Locked) {
			// CancelInvoke drops the pending soundPlayer beep scheduled by locking.
			this.CancelInvoke();
			emitter.Stop();
			emitter.Play(lockedSound);
		}
		
		if(this.currentStatus == FWeaponPointerTargetStatus.Enemy && prevStatus == FWeaponPointerTargetStatus.Locked) {
			this.CancelInvoke();
			emitter.Stop();
		}

		if(this.currentStatus == FWeaponPointerTargetStatus.Enemy) {
			this.CancelInvoke();
			emitter.Stop();
		}
	}

	/// <summary>
	/// Each pass shortens the delay by stepTime, schedules one beep after it and waits that long,
	/// so beeps speed up. For example, a maxtime of 1 and a step of 0.2 give 0.8, 0.6, 0.4 seconds.
	/// The status is checked again after every wait.
	/// </summary>
	public IEnumerator locking() {
		while(currentStatus == FWeaponPointerTargetStatus.Locking) {
			this.delaytime = this.delaytime - stepTime;
			Invoke("soundPlayer", this.delaytime);
			yield return StartCoroutine(FTools.FWaitForSeconds(this.delaytime));
		}
		yield break;
	}

	private void soundPlayer() {
		this.emitter.Play(this.lockingSound);
	}
}
