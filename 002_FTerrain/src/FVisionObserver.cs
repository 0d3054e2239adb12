/*
 * Tracks vision emitters and each frame rates how visible each one is, picking the most visible as
 * actualDominantEmitter. Start takes the GameController's current emitters and subscribes to
 * emitter additions until destroyed. CheckVision zeroes emitters outside the field of view or
 * behind geometry on visionCollisionMask, and otherwise lowers visibility with distance. Setting
 * customUpdate lets another component call CheckVision instead of Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class FVisionObserver : MonoBehaviour
{
	public float checkRate;
	public bool checkFieldOfView = false;
	public float fieldOfView;
	
	public List<FRelativeVisionEmitterInfo> actualEmitters;
	public FRelativeVisionEmitterInfo actualDominantEmitter;
	
	/// <summary>
	/// Keeps the GameController subscription single, so repeated register or deregister calls don't
	/// add or remove the handler twice.
	/// </summary>
	bool eventsRegistered = false;
	public LayerMask visionCollisionMask;
	
	public Transform thisTransform;
	
	public bool customUpdate = false;
	
	private int i=0;
	private Vector3 tgtPos;
	private Vector3 aPos;
	private Vector3 tmpDir;
	public float tmpAngle;
	
	public List<FVisionEmitter> tmpE;
	
	void RegisterEvents() {
		if(eventsRegistered)
			return;
		eventsRegistered = true;
		
		GameController.onVisionEmitterAdd += AddEmitter;
	}
	
	void DeRegisterEvents() {
		if(!eventsRegistered)
			return;
		eventsRegistered = false;
		
		GameController.onVisionEmitterAdd -= AddEmitter;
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
			CheckVision();
	}
	
	public void CheckVision() {
		actualDominantEmitter = null;
		
		
		for(i=0; i<actualEmitters.Count; i++) {
			if(actualEmitters[i] != null && actualEmitters[i].emitter != null) {
				tgtPos = actualEmitters[i].emitter.thisTransform.position;
				aPos = thisTransform.position;
				
				if(checkFieldOfView) {
					tmpDir = tgtPos - aPos;
					actualEmitters[i].angle = Mathf.Abs(Vector3.Angle(thisTransform.forward, tmpDir));
					// Half the field of view applies on each side of forward; with fieldOfView 90,
					// an emitter at 45 degrees or more is unseen.
					if(actualEmitters[i].angle >= fieldOfView/2f) {
						actualEmitters[i].actualVisibility = 0;
						continue;
					}
				}
				
				if(!Physics.Linecast(aPos, tgtPos, (int)visionCollisionMask)) {
					// Distance is divided by the scale factor before the decay per meter is
					// applied; the result is clamped between 0 and the emitter's own visibility.
					actualEmitters[i].dst = Mathf.Abs(Vector3.Distance(aPos, tgtPos)) / FUnitConverter.scale_factor;
					actualEmitters[i].actualVisibility = actualEmitters[i].emitter.visibilityAtOrigin -  actualEmitters[i].dst * GameController.visionDecayPerMeter;
					actualEmitters[i].actualVisibility = Mathf.Clamp(actualEmitters[i].actualVisibility, 0, actualEmitters[i].emitter.visibilityAtOrigin);
					if(actualDominantEmitter == null || actualEmitters[i].actualVisibility > actualDominantEmitter.actualVisibility) {
						actualDominantEmitter = actualEmitters[i];
					}
				} else {
					actualEmitters[i].actualVisibility = 0;
				}
			}
		}
	}
	
	public void AddEmitter(FVisionEmitter tgt) {
		actualEmitters.Add(new FRelativeVisionEmitterInfo(tgt));
	}
	
	public void GetAllEmitters() {
		tmpE = GameController.GetVisionEmitters();
		if(tmpE == null)
			return;
		actualEmitters = new List<FRelativeVisionEmitterInfo>();
		for(i=0; i<tmpE.Count; i++) {
			actualEmitters.Add(new FRelativeVisionEmitterInfo(tmpE[i]));
		}
	}
}
