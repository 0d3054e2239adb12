/*
 * Turns a servo part, and any extra transforms, to an angle set by its input, within
 * minRot..maxRot degrees around rotateVector, and drives a servo sound from how far it still has
 * to turn. ServoSetup must run first: it records rest rotations and sets settedUp, and until then
 * UpdateServo does nothing. On each pre-physics step, UpdateServo reads input and may draw battery
 * energy. ProcessInput then maps the input, or in toggle mode a timed 0..1 animation, to a
 * rotation through ProcessMainRotation, and passes the same value to ProcessOtherInputRelated for
 * subclasses. FxUpdate later uses the angSpeedRatio left by ProcessMainRotation to start, stop and
 * feed the sound.
 */
using UnityEngine;
using FExtensions;

public class BasicServo : FVehicleObject {
	
	public float rotSpeed = 1000f;
	public Vector3 rotateVector = Vector3.up;
	/// <summary>
	/// Limits in degrees. Negative input is scaled by |minRot| and positive input by |maxRot|, so
	/// the range can be asymmetric.
	/// </summary>
	public float minRot = -4f;
	public float maxRot = 4f;
	public float inputMultiplier = 1;
	public bool toggleMode;
	
	/// <summary>
	/// When set, input is accumulated over time into wantedInput instead of replacing it, so
	/// releasing the stick holds the last position.
	/// </summary>
	public bool additiveInput = false;
	public float additiveInputSpeed = 4f;
	
	public EngineSoundController soundController;
	
	public bool advancedSoundInfo;
	
	public FBattery battery;
	public float energyDrainRate;
	
	public bool passiveServo;
	public bool useBattery;
	
	public Transform targetTransform;
	/// <summary>
	/// Extra transforms turned by the same input. They are set to their target rotation directly
	/// each step, while targetTransform is slerped toward its target.
	/// </summary>
	public Transform[] targetTransforms;
	protected Quaternion initialLocalRotation;
	protected Quaternion[] initialLocalRotations;
	
	protected Rigidbody rootRigidbody;
	
	protected bool settedUp;
	
	Quaternion tLocalRotation;
	Quaternion tFinalRotation;
	
	Quaternion tLocalRotation_t; //t for targetTransform
	Quaternion tFinalRotation_t; //t for targetTransform
	
	/// <summary>
	/// Kept between steps and changed only while inputActive, so the servo holds its last demand
	/// when input is off.
	/// </summary>
	float wantedInput;
	
	/// <summary>
	/// Remaining angle to turn, times rotSpeed, divided by the full range. Zero switches the servo
	/// sound off.
	/// </summary>
	protected float angSpeedRatio;
	
	protected float fInput;
	protected float fInputDelta;
	float pIn;
	public float toggleRate = 0.5f;
	
	public bool onlyPositiveInput;
	
	public float currentRotationState;
	Vector3 finalRotEuler;
	float aRotAngle;
	Quaternion tRot;
	
	
	public virtual void ServoSetup(Rigidbody rigidbody){
		rootRigidbody = rigidbody;
		if(targetTransform == null){
			targetTransform = transform;
		}
		
		initialLocalRotation = targetTransform.localRotation;
		
		// initialLocalRotations is built only when targetTransforms is assigned.
		// ProcessMainRotation indexes the two arrays in step.
		if(targetTransforms != null){
			initialLocalRotations = new Quaternion[targetTransforms.Length];
			for(int i = 0; i < targetTransforms.Length; i++){
				initialLocalRotations[i] = targetTransforms[i].localRotation;
			}
		}
				
		settedUp = true;
	}
	
	public void BatterySetup(FBattery bat){
		battery = bat;
	}
	
	public bool currentStatus;
	public float tAnimationLength;
	protected float nextToggleTime;
	
	float currentTAnimState;
	float currentTAnimRange;
	float tAnimStartState;
	float tAnimStartTime;
	float tAnimEndTime;
	bool tAnimating;
	float tAnimDirection;
	float adjInput;
	
	public System.Action<bool> onAnimationComplete;
	public System.Action<bool> onAnimationStart;
	public System.Action<bool, float> onAnimationUpdate;
	
	public override void FxUpdate (){
		if (!on || !isActiveAndEnabled)
			return;
		
		base.FxUpdate();
		UpdateServoSound(angSpeedRatio);
	}
	
	public override void PrePhysicsUpdate ()
	{
		base.PrePhysicsUpdate ();
		UpdateServo();
	}
	
	public override void VehicleDestroyed (FDamage dmg)
	{
		if(soundController != null){
			soundController.EngineOff();
		}
	}
	
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		onAnimationComplete = null;
		onAnimationStart = null;
		onAnimationUpdate = null;
	}
	
	public virtual void UpdateServo(){
		if(!on || !settedUp){
			return;
		}
		if(inputActive){
			if(additiveInput){
				// With additiveInputSpeed 4, a full input and a 0.1 s frame, wantedInput grows by
				// 0.4 per frame and reaches the clamp of 1 in three frames.
				wantedInput += Time.deltaTime * additiveInputSpeed * (input.GetValue() + input.trimValue) * inputMultiplier;
			}
			else {
				wantedInput = (input.GetValue() + input.trimValue) * inputMultiplier;
			}
			wantedInput = Mathf.Clamp(wantedInput, -1f, 1f);
	
		}
		
		float absoluteWI = Mathf.Abs(wantedInput);
		
		// With useBattery, the drain is proportional to |wantedInput|. If GetEnergy returns false,
		// the servo skips rotating this step.
		if(useBattery && !battery.GetEnergy(energyDrainRate * absoluteWI)){
			return;
		}
		
		ProcessInput(wantedInput);
	}
	
	public virtual void ProcessOtherInputRelated(float wi){
		
	}
	
	
	public virtual void ProcessMainRotation(float wi){
		tLocalRotation = targetTransform.localRotation;
		tFinalRotation = initialLocalRotation * ComputeLocalRotation(tLocalRotation, wi).Clamp(minRot, maxRot);
		
		// With 2° left to turn, rotSpeed 1000 and a -4..4 range, the ratio is 2*1000/8 = 250.
		angSpeedRatio = (Quaternion.Angle(tLocalRotation, tFinalRotation) * rotSpeed) / (maxRot - minRot);
		
	 	// Slerp clamps its factor, so with the default rotSpeed 1000 any normal frame time gives a
	 	// factor of 1 and the part reaches its target in one step.
	 	tFinalRotation = Quaternion.Slerp(tLocalRotation, tFinalRotation, Time.deltaTime * rotSpeed);
		// This is the previous input minus the current one, per second, clamped to ±1, so it is
		// positive when the input falls.
		fInputDelta = Mathf.Clamp((pIn - wi) / Time.deltaTime, -1, 1);
		pIn = wi;
		
		fInput = pIn;
		
		targetTransform.localRotation = tFinalRotation;
		
		if(targetTransforms != null){
			for(int i = 0; i < targetTransforms.Length; i++){
				tLocalRotation_t = targetTransforms[i].localRotation;
				tFinalRotation_t = initialLocalRotations[i] * ComputeLocalRotation(tLocalRotation_t, wi).Clamp(minRot, maxRot);
				targetTransforms[i].localRotation = tFinalRotation_t;
			}
		}
		
		// Finds the angle actually reached relative to rest. eulerAngles run 0..360, so the
		// magnitude is folded into -180..180 before dividing by the limit for the input's
		// direction.
		tRot = tFinalRotation * Quaternion.Inverse(initialLocalRotation);
		finalRotEuler = Vector3.Scale(tRot.eulerAngles, rotateVector);
		
		aRotAngle = finalRotEuler.magnitude;
		
		if(aRotAngle > 180){
			aRotAngle = aRotAngle - 360;
		}
		// maxRot 4 with a reached angle of 2 gives 0.5. With minRot -4, a -2° turn reads 358,
		// folds to -2, and -(-2)/-4 gives -0.5.
		if(wi > 0){
			currentRotationState = aRotAngle / maxRot;
		}else{
			currentRotationState = -aRotAngle / minRot;
		}
		
		currentRotationState = Mathf.Clamp(currentRotationState, -1f, 1f);
	}
	
	public virtual void ProcessInput (float wi){
		if(onlyPositiveInput){
			wi = Mathf.Clamp(wi, 0, 1f);
		}
	
		// Toggle mode turns an input above 0.7 into an on/off state with a timed animation.
		// Joystick axis-buttons skip toggle mode and pass their value straight through.
		if(toggleMode && (input == null || !input.isJoyAxisButton)){
			if(wi > 0.7f){
				// nextToggleTime makes the state flip at most once per toggleRate seconds while
				// the input is held. The animation restarts from its current state on every step
				// the input stays above 0.7.
				if(Time.time > nextToggleTime){
					nextToggleTime = Time.time + toggleRate; 
					currentStatus = !currentStatus;
				}
				tAnimStartTime = Time.time;
				tAnimStartState = currentTAnimState;
				
				if(currentStatus){
					tAnimDirection = 1f;
					currentTAnimRange = 1 - tAnimStartState;
				}
				else{
					tAnimDirection = -1f;
					currentTAnimRange = -tAnimStartState;
				}
				// The duration scales with the distance left: going from state 0.4 to on (range
				// 0.6) with tAnimationLength 2 takes 1.2 s.
				tAnimEndTime = Time.time + (Mathf.Abs(currentTAnimRange) * tAnimationLength);
				tAnimating = true;
			}
			
			if(tAnimating){
				currentTAnimState = TAnimate();
				if(onAnimationUpdate != null)
					onAnimationUpdate(currentStatus, currentTAnimState);
			}
			
			adjInput = currentTAnimState;
		}
		else{
			adjInput = wi;			
		}
		
		ProcessMainRotation(adjInput);
		ProcessOtherInputRelated(adjInput);
	}
	
	float cTAnimDelta;	//current tanim delta
	
	/// <summary>
	/// Interpolates linearly from tAnimStartState across currentTAnimRange by the elapsed fraction
	/// of the duration. Within 2 ms of the end it snaps to 1 or 0 and stops. Halfway through the
	/// 1.2 s example, 0.4 + 0.6*(1-0.5) gives 0.7. Returns 0 when not animating.
	/// </summary>
	public virtual float TAnimate(){//toggle animate
		float final = 0f;
		
		if(tAnimating){
			cTAnimDelta = tAnimEndTime - Time.time;
			
			if(cTAnimDelta <= 0.002f){
				if(currentStatus){
					final = 1f;
				}
				else {
					final = 0f;
				}
				
				tAnimating = false;
				
				if(onAnimationUpdate != null)
					onAnimationUpdate(currentStatus, final);
			}
			else {
				final = tAnimStartState + (currentTAnimRange * (1 - (cTAnimDelta / Mathf.Abs(currentTAnimRange * tAnimationLength))));
			}
		}
		
		return final;
	}
	
	bool engineOn;
	
	/// <summary>
	/// engineOn tracks the sound state, so EngineOn and EngineOff are sent only on a change, not
	/// every frame.
	/// </summary>
	protected void UpdateServoSound(float angSpeedRatio){
		if(soundController != null){
			float absSpeed = Mathf.Abs(angSpeedRatio);
			
			if(absSpeed < float.Epsilon){
				if(engineOn){
					engineOn = false;
					soundController.EngineOff();
				}
			}
			else {
				if(!engineOn){
					engineOn = true;
					soundController.EngineOn();
				}
			}
			
			// advancedSoundInfo feeds the input value and its rate instead of the movement ratio.
			if(advancedSoundInfo){
				soundController.FixedEngineUpdate(fInput, fInputDelta);
			}
			else {
				soundController.FixedEngineUpdate(angSpeedRatio);
			}
			soundController.EngineUpdate();
		}
	}
	
	/// <summary>
	/// Maps input -1..1 to degrees around rotateVector: -0.5 with minRot -4 gives -2°, and 0.5 with
	/// maxRot 4 gives 2°. A passive servo returns the rotation last stored in tInputRotation unless
	/// force is set.
	/// </summary>
	public virtual Quaternion ComputeLocalRotation(Quaternion localRotation, float inputValue, bool force = false){
		if(!passiveServo || force){
			cI = inputValue;
			
			if(cI < 0){
				cI *= Mathf.Abs(minRot);	
			}
			else if(cI > 0){
				cI *= Mathf.Abs(maxRot);
			}
			
			tInputRotation = Quaternion.Euler(rotateVector * cI);
		}
		
		return tInputRotation;
	}
	
	Quaternion tInputRotation;
	float cI;//current input
}
