/*
 * Each frame runs the observer's vision check and keeps the dominant emitter's target when its
 * visibility exceeds minVisibility, otherwise clears it.
 */
using UnityEngine;

public class VisionAwareness : MonoBehaviour {
	public FVisionObserver visionObserver;
	public LayerMask sightLayerMask;
	public float minVisibility = 0;
	public FRelativeVisionEmitterInfo actualTargetEmitter;
	public bool lookAtTarget = false;
	public AwarenessTargetInfo target;
	
	private void Start () {
		if(visionObserver != null) {
			// Stops the observer checking in its own Update, so CheckVision runs once per frame
			// from here.
			visionObserver.customUpdate = true;
		}
	}
	
	
	void Update () {
		visionObserver.CheckVision();
		if(visionObserver.actualDominantEmitter != null && visionObserver.actualDominantEmitter.actualVisibility > minVisibility) {
			actualTargetEmitter = visionObserver.actualDominantEmitter;
			target = visionObserver.actualDominantEmitter.emitter.tgtInfo;
			if(lookAtTarget) {
				transform.LookAt(target.tgtTr);
			}
		} else {
			target = null;
			actualTargetEmitter = null;
		}
	}
}
