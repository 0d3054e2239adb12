/*
 * Works out how loud each sound emitter is at this object and which one is loudest. Start
 * subscribes to GameController.onSoundEmitterAdd, then loads the emitters already in the scene;
 * emitters announced later are appended by AddEmitter. CheckVolumes then refreshes each entry's
 * distance and volume, once per frame or when the owner calls it.
 */
using UnityEngine;
using System.Collections.Generic;

public class FSoundListener : MonoBehaviour
{
	public float checkRate;
	public float actualVolume;
	
	public List<FRelativeSoundEmitterInfo> actualEmitters;
	public FRelativeSoundEmitterInfo actualDominantEmitter;
	
	/// <summary>
	/// Guards against subscribing to onSoundEmitterAdd twice, or unsubscribing when not subscribed.
	/// </summary>
	bool eventsRegistered = false;
	public LayerMask soundCollisionMask;
	
	public Transform thisTransform;
	
	/// <summary>
	/// When true, Update skips the refresh and the owner must call CheckVolumes itself.
	/// </summary>
	public bool customUpdate = false;
	
	private int i=0;
	private Vector3 tgtPos;
	private Vector3 aPos;
	
	public List<FSoundEmitter> tmpE;
	
	void RegisterEvents() {
		if(eventsRegistered)
			return;
		eventsRegistered = true;
		
		GameController.onSoundEmitterAdd += AddEmitter;
	}
	
	void DeRegisterEvents() {
		if(!eventsRegistered)
			return;
		eventsRegistered = false;
		
		GameController.onSoundEmitterAdd -= AddEmitter;
	}
	
	public void Start() {
		thisTransform = transform;
		
		//Manage Registrations
		RegisterEvents();
		GetAllEmitters();
	}
	
	public void OnDestroy() {
		//Manage Registrations
		DeRegisterEvents();
	}
	
	void Update() {
		if(!customUpdate)
			CheckVolumes();
	}
	
	public void CheckVolumes() {
		// Stays null when the list is empty or every emitter is blocked.
		actualDominantEmitter = null;
		
		
		for(i=0; i<actualEmitters.Count; i++) {
			if(actualEmitters[i] != null && actualEmitters[i].emitter != null) {
				tgtPos = actualEmitters[i].emitter.thisTransform.position;
				aPos = thisTransform.position;
				// A hit on soundCollisionMask silences the emitter, keeps its old dst and leaves
				// it out of the dominant choice.
				if(!Physics.Linecast(aPos, tgtPos, (int)soundCollisionMask)) {
					actualEmitters[i].dst = Mathf.Abs(Vector3.Distance(aPos, tgtPos)) / FUnitConverter.scale_factor;
					// Distance is divided by FUnitConverter.scale_factor before the decay applies.
					// For example, volumeAtOrigin 80, dst 20 and decay 2 give 40; the clamp keeps
					// the result between 0 and volumeAtOrigin.
					actualEmitters[i].actualVolume = actualEmitters[i].emitter.volumeAtOrigin -  actualEmitters[i].dst * GameController.dbDecayPerMeter;
					actualEmitters[i].actualVolume = Mathf.Clamp(actualEmitters[i].actualVolume, 0, actualEmitters[i].emitter.volumeAtOrigin);
					// The strict comparison keeps the earlier emitter on a tie.
					if(actualDominantEmitter == null || actualEmitters[i].actualVolume > actualDominantEmitter.actualVolume) {
						actualDominantEmitter = actualEmitters[i];
					}
				} else {
					actualEmitters[i].actualVolume = 0;
				}
			}
		}
	}
	
	public void AddEmitter(FSoundEmitter tgt) {
		actualEmitters.Add(new FRelativeSoundEmitterInfo(tgt));
	}
	
	/// <summary>
	/// Replaces the whole list, so any entries added before this call are dropped; with no emitter
	/// in the scene yet the list stays as it is.
	/// </summary>
	public void GetAllEmitters() {
		tmpE = GameController.GetSoundEmitters();
		if(tmpE == null)
			return;
		actualEmitters = new List<FRelativeSoundEmitterInfo>();
		for(i=0; i<tmpE.Count; i++) {
			actualEmitters.Add(new FRelativeSoundEmitterInfo(tmpE[i]));
		}
	}
}

/// <summary>
/// The vision counterpart of FRelativeSoundEmitterInfo, holding an emitter's visibility, distance
/// and angle.
/// </summary>
[System.Serializable]
public class FRelativeVisionEmitterInfo {
	public FVisionEmitter emitter;
	
	public float actualVisibility = 0;
	public float dst = 0;
	public float angle = 0;
	
	public FRelativeVisionEmitterInfo() {
	}
	
	public FRelativeVisionEmitterInfo(FVisionEmitter emt) {
		emitter = emt;
	}
}
