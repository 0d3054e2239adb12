/*
 * Applies a thrust force from one vehicle part to the vehicle's root rigidbody and drives the
 * engine sound and noise level. EngineSetup must run first, since CFixedUpdate returns while
 * rootRigidbody is null, and Enable must set on for the per-step hooks to run. Each fixed step
 * reads input into a smoothed throttle, scales maxForce by damage and power-up multipliers, turns
 * the result into a world-space force and adds it, then passes the throttle to the sound
 * controller. CUpdate handles the per-frame sound and noise emitter. Realistic and arcade force
 * levels are kept apart, so switching modes can restore the base force.
 */
using UnityEngine;

public class BasicEngine : FVehicleObject {
	
	public EngineSoundController soundController;
	/// <summary>
	/// Rate at which actualThrottle follows the input. Multiplied by Time.fixedDeltaTime it forms
	/// the Lerp factor: with a 0.02 s step the default 100 gives 2, Lerp clamps that to 1, and the
	/// throttle jumps straight to the input.
	/// </summary>
	public float engineLerp = 100f;
	public float actualThrottle;
	public float damageEfficiency = 1f;
	public float powerUpMultiplier = 1f;
	public bool debugForces;
	public bool disablePhysics;
	public bool disableFX;
	public float maxForce;
	public float actualForce;
	/// <summary>
	/// maxForce after damage and power-up scaling, recomputed each fixed step before the force is
	/// calculated.
	/// </summary>
	float actualMaxForce;
	public float smooth;
	public Rigidbody rootRigidbody;
	public float actualAcceleration;
	public Transform thisTransform;
	public Vector3 forceVector = Vector3.forward;
	public bool forceAtPosition;
	public float inputMultiplier = 1f;
	public bool negativeForce;
	public Vector3 completeForceVector;
	public Transform this_transform;
	public float noiseInDb;
	public float actualNoiseInDb;
	public GameObject controllerGO;
	public AwarenessTargetInfo awarenessInfo;
	public Transform controllerTransform;
	public FSoundEmitter soundEmitter;
	/// <summary>
	/// Reference force used to normalise actualForce. It follows the current mode's base force and
	/// ignores damage and power-ups.
	/// </summary>
	public float originalMaxForce;
	public float normalizedActualForce;
	
	/// <summary>
	/// Taken from the inspector value in Awake. The arcade force is derived from it, and realistic
	/// mode restores it.
	/// </summary>
	protected float realisticMaxForce;
	protected float arcadeMaxForce;
	
	public Quaternion realisticRotation;
	public Quaternion arcadeRotation;
	
	/// <summary>
	/// Captured once in EngineSetup by multiplying this part's world position by the root's
	/// world-to-local matrix.
	/// </summary>
	protected Vector3 initialLocalPosition;
	/// <summary>
	/// Added to the channel input in ProcessInput, so other code can push throttle on top of the
	/// player's input.
	/// </summary>
	public float scriptableInput;
	public float dInput;
	
	[ContextMenu("RecordRealisticRotation")]
	protected void RecordRealisticRotation(){
		realisticRotation = transform.localRotation;
	}
	
	[ContextMenu("RecordArcadeRotation")]
	protected void RecordArcadeRotation(){
		arcadeRotation = transform.localRotation;
	}
	
	[ContextMenu("SetRealisticRotation")]
	public virtual void SetRealisticRotation(){
		Debug.LogError("BasicEngine SetRealisticRotation", this);
		transform.localRotation = realisticRotation;
	}
	
	[ContextMenu("SetArcadeRotation")]
	public virtual void SetArcadeRotation(){
		Debug.LogError("BasicEngine SetArcadeRotation", this);
		transform.localRotation = arcadeRotation;
	}
	
	/// <summary>
	/// Engines start off. maxForce is copied before any mode switch, so the normalising reference
	/// and the realistic base both hold the inspector value.
	/// </summary>
	void Awake(){
		on = false;
		originalMaxForce = maxForce;
		realisticMaxForce = maxForce;
	}
	
	public override void Start(){
		this_transform = transform;
		StartSetup();
		SetupSoundEmitter();
		base.Start();
	}
	
	public override void Setup(VehicleController cnt){
		base.Setup(cnt);
	}
	
	protected override void OnDestroy(){
		base.OnDestroy();
	}
	
	public override void CReset(){
		base.CReset();
		powerUpMultiplier = 1f;
		damageEfficiency = 1f;
	}

	public virtual void StartSetup(){
		
	}
	
	public virtual void ArcadeModeSet (bool st){
		if(st){

		}
	}
	
	public virtual void RestoreRealisticSettings(){
		maxForce = realisticMaxForce;
		originalMaxForce = realisticMaxForce;
	}
	
	/// <summary>
	/// The arcade force is always derived from the realistic base, so repeated calls do not
	/// compound. With realisticMaxForce 100 and multiplier 1.5, every call sets maxForce and
	/// originalMaxForce to 150.
	/// </summary>
	public virtual void SetArcadeForce(float multiplier){
		arcadeMaxForce = realisticMaxForce * multiplier;
		maxForce = arcadeMaxForce;
		originalMaxForce = arcadeMaxForce;
	}
	
	public override void Toggle(bool st){
		
	}
	
	/// <summary>
	/// Gives this engine its own channel and turns input on. ProcessInput ignores input while
	/// inputActive is false.
	/// </summary>
	public virtual void SetInput (FInputChannel ch){
		privateInput = true;
		input = ch;
		inputActive = true;
	}
	
	public void SetInput(InputId iId){
		inputId = iId;
	}
	
	public override void DisableInput (){
		base.DisableInput ();
		inputActive = false;
	}
	
	/// <summary>
	/// Must be called with the vehicle's root rigidbody before the engine produces force. It caches
	/// transforms and then calls ExtendedSetup for subclasses.
	/// </summary>
	public void EngineSetup (Rigidbody rootR){
		rootRigidbody = rootR;
		thisTransform = transform;
		initialLocalPosition = (Vector3)(thisTransform.root.worldToLocalMatrix * thisTransform.position);
		controllerGO = rootR.gameObject;
		controllerTransform = rootR.transform;
		ExtendedSetup();
	}
	
	public virtual void ExtendedSetup(){
	
	}

	public void SetupSoundEmitter(){
		if(soundEmitter != null){
			if(controllerTransform != null){
				soundEmitter.SetTargetOfAttention(awarenessInfo);
			}
			else {
				soundEmitter.SetTargetOfAttention(awarenessInfo);
			}
		}
	}
	
	public virtual void Enable (){
		on = true;
		if(soundController != null){
			soundController.EngineOn();
		}
	} 
	
	/// <summary>
	/// Zeroes the throttle and runs one more physics and FX pass while still on, so the noise
	/// emitter level drops to zero. Then it marks the engine off and stops the sound.
	/// </summary>
	public virtual void Disable(){
		actualThrottle = 0;
		if(!disablePhysics){
			PhysicsUpdate();
		}
		
		if(!disableFX){
			FXUpdate();
		}
		
		on = false;
		if(soundController != null){
			soundController.EngineOff();
		}
	}
	
	/// <summary>
	/// Order matters: input sets actualThrottle, then actualMaxForce is scaled, then the force
	/// vector is built from both. Only after that is the force applied and passed to sound.
	/// </summary>
	public virtual void CFixedUpdate () {
		if(rootRigidbody == null || !on)
			return;
		ProcessInput();
		
		// With maxForce 1000, damageEfficiency 0.5 and powerUpMultiplier 2, actualMaxForce is
		// 1000.
		actualMaxForce = maxForce * damageEfficiency * powerUpMultiplier;
		CalculateCompleteForce();
		if(!disablePhysics){
			PhysicsUpdate();
		}
		
		FixedSoundUpdate();
	}
	
	public virtual void CUpdate (){
		if(!on)
			return;
		if(!disableFX){
			FXUpdate();
		}
	}
	
	public virtual void FixedEffectsUpdate(){
		
	}
	
	public virtual void FXUpdate (){
		SoundUpdate();
		SoundEmitterUpdate();
	}
	
	public virtual void PhysicsUpdate(){
		AddForce();
	}
	
	public virtual void ProcessInput (){
		if(!inputActive)
			return;
		
		// Reset each step, so an engine without fuel gets zero input and its throttle eases toward
		// zero.
		dInput = 0;
		
		if(HasFuel()){
			// Trim and scriptable input are added after the multiplier, so inputMultiplier scales
			// only the live channel value.
			dInput = (input.GetValue() * inputMultiplier) + input.trimValue + scriptableInput;
		}
		
		actualThrottle = Mathf.Lerp(actualThrottle, dInput, Time.fixedDeltaTime * engineLerp);
		// Clamped after the Lerp because the summed input can go beyond ±1.
		actualThrottle = Mathf.Clamp(actualThrottle, -1f, 1f);
		
		// Without negativeForce, reverse throttle is cut to zero, so the engine only pushes along
		// forceVector.
		if(!negativeForce && actualThrottle < 0){
			actualThrottle = 0;
		}
	}
	
	public virtual void CalculateCompleteForce(){
		actualForce = actualMaxForce * actualThrottle;
		// Only forward force within 0..originalMaxForce counts. actualForce 750 with
		// originalMaxForce 1000 gives 0.75, and reverse force gives 0. An originalMaxForce of 0
		// yields NaN.
		normalizedActualForce = Mathf.Clamp(actualForce, 0, originalMaxForce) / originalMaxForce;
		
		// forceVector is local to this part. Rotating it by the part's world rotation and scaling
		// by actualForce gives the world-space force for the root rigidbody.
		completeForceVector = thisTransform.rotation * forceVector * actualForce;
	}
	
	public virtual bool HasFuel(){
		return true;
	}
	
	Vector3 tPos;
	
	/// <summary>
	/// Skipped when there is no force. With forceAtPosition the force acts at this part's position,
	/// so an off-centre engine also adds torque. Otherwise it pushes through the centre of mass.
	/// </summary>
	public virtual void AddForce (){
		if(actualForce == 0)
			return;
		tPos = thisTransform.position;
		
		if(debugForces){
			Debug.DrawRay(tPos, completeForceVector, Color.green);
		}
		if(forceAtPosition){
			rootRigidbody.AddForceAtPosition(completeForceVector, tPos, ForceMode.Force);
		}
		else {
			rootRigidbody.AddForce(completeForceVector);
		}
	}
	
	public virtual void FixedSoundUpdate(){
		if(soundController != null){
			soundController.FixedEngineUpdate(actualThrottle);
		}
	}
	
	public virtual void SoundUpdate(){
		if(soundController != null){
			soundController.EngineUpdate();
			soundController.GetEnginePowerMultiplier(powerUpMultiplier);
		}
	}
	
	public virtual void SoundEmitterUpdate(){
		// Set before the null check, so actualNoiseInDb stays current even without an emitter. It
		// goes negative with a negative throttle.
		actualNoiseInDb = noiseInDb * actualThrottle;
		if(soundEmitter == null)
			return;
		soundEmitter.volumeAtOrigin = actualNoiseInDb;
	}
}
