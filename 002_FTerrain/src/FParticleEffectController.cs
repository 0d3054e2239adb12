/*
 * Drives a legacy particle effect from one intensity value between 0 and 1. FParticleEffectInfo is
 * serialized configuration: it checks whether the current platform or device turns the effect off,
 * spawns a single controller from a prototype, and forwards intensity, position and velocity to
 * it. FParticleEffectController maps intensity onto emission rate and random force, moves the
 * effect, and scales the incoming velocity into the emitter.
 */
using UnityEngine;
using System;

[Serializable]
public class FParticleEffectInfo {
	public string targetTag;
	public GameObject prototype;
	public float maxValue;
	public FPlatformAndDeviceInfo[] disableOnPlatforms;
	
	public FParticleEffectController instanceController;
	
	/// <summary>
	/// Only configuration is copied; instanceController stays null, so each copy spawns its own
	/// instance.
	/// </summary>
	public FParticleEffectInfo(FParticleEffectInfo input) {
		this.targetTag = input.targetTag;
		this.prototype = input.prototype;
		this.maxValue = input.maxValue;
		this.disableOnPlatforms = input.disableOnPlatforms;
	}
	
	public bool CheckPlatform()
	{
		// Returns false as soon as any entry matches the current platform and device, and true
		// when none do. disableOnPlatforms must not be null.
		for (int i = 0; i < disableOnPlatforms.Length; ++i)
		{
			if (disableOnPlatforms[i].Check(MainController.actualPlatform, MainController.actualDeviceId))
			{
				return false;
			}
		}
		
		return true;
	}
	
	public void SetupInstance(Transform tr = null) {
		// Spawns at most once. The prototype's root needs an FParticleEffectController, or the
		// parenting line fails on a null controller.
		if (instanceController == null && prototype != null) {
			instanceController = ((GameObject)GameObject.Instantiate(prototype)).GetComponent<FParticleEffectController>();
			instanceController.transform.parent = tr;
		}
	}

	public void DestroyInstance() {
		if (instanceController != null) {
			GameObject.Destroy(instanceController.gameObject);
		}
	}

	public void UpdateEffect (float vl) {
		if (instanceController != null) {
			instanceController.UpdateEffect(vl);
		}
	}

	public void UpdateEffect (float vl, Vector3 pos) {
		if (instanceController != null) {
			instanceController.UpdateEffect(vl, pos);
		}
	}
	
	public void UpdateEffect (float vl, Vector3 pos, Vector3 vel) {
		if (instanceController != null) {
			instanceController.UpdateEffect(vl, pos, vel);
		}
	}
}

public class FParticleEffectController : MonoBehaviour {
	public ParticleEmitter emitter;
	public ParticleAnimator animator;
	public Vector3 roundForceMin;
	public Vector3 roundForceMax;
	
	public float minEmission;
	public float maxEmission;
	
	public Vector3 velocityScaler = new Vector3(-1f,-1f,-1f);
	public bool useWorldVelocity;
	public bool useLocalVelocity;
	
	protected float wMinE;
	protected float wMaxE;
	protected Transform thisTransform;
	
	
	// Use this for initialization
	protected void Awake () {
		// The transform is cached here, so UpdateEffect relies on Awake having run first.
		thisTransform = transform;
	}

	public virtual void UpdateEffect(float vl) {
		UpdateEffect(vl, thisTransform.position);
	}

	public virtual void UpdateEffect(float vl, Vector3 pos) {
		// Lerp clamps vl to 0..1. With minEmission 10, maxEmission 50 and vl 0.25, the rate is 20.
		// When vl is 0 or below, emission stops and the rate is left as it was.
		float f = Mathf.Lerp(minEmission, maxEmission, vl);
		
		if(vl > 0){
			emitter.emit = true;
			emitter.maxEmission = f;
			emitter.minEmission = f;
		}
		else{
			emitter.emit = false;
		}
		
		if(animator != null) animator.rndForce = Vector3.Slerp(roundForceMin,roundForceMax, vl);

		thisTransform.position = pos;
	}
	
	public virtual void UpdateEffect(float vl, Vector3 pos, Vector3 vel) {
		UpdateEffect(vl, pos);
		
		// The default scaler of (-1,-1,-1) reverses the velocity, so (2,0,5) becomes (-2,0,-5).
		vel.x *= velocityScaler.x;
		vel.y *= velocityScaler.y;
		vel.z *= velocityScaler.z;
		
		// Local velocity is the scaled vector rotated into the effect's own space, while world
		// velocity uses it unchanged. Either flag, both or neither may be set.
		if(useLocalVelocity) emitter.localVelocity = thisTransform.InverseTransformDirection(vel);
		if(useWorldVelocity) emitter.worldVelocity = vel;
	}

}
