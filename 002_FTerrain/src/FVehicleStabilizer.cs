/*
 * Turns four input channels (pitch, roll, yaw, throttle) and a difficulty-selected
 * FVSStabilizationSettings into per-frame engine commands for a rigidbody vehicle. Each update
 * reads velocities and angles in local space and converts user input into PID outputs that track a
 * target. It then adds corrections that hold rotation and brake drift, and sends user and
 * stabilization values separately to every engine. Internal_Setup must run first, and a settings
 * object must be applied, because every stage reads actualSetting and the PIDs it owns. Switching
 * settings therefore also switches which PID instances carry state.
 */
using System;
using UnityEngine;


public class FVehicleStabilizer : FVehicleStabilizerBase
{
	/// <summary>
	/// Scale the raw pitch, bank and yaw channel values in UpdateData before any stage uses them;
	/// throttle is read unscaled.
	/// </summary>
	public float pitchInputSens = 0.4f;
    public float bankInputSens = 0.4f;
    public float yawInputSens = 0.4f;

	/// <summary>
	/// Passed to every engine as the balance argument for the matching axis, for both user and
	/// stabilization values.
	/// </summary>
	public float pitchEngineBalance = 0.1f;
    public float rollEngineBalance = 0.1f;
    public float yawEngineBalance = 0.1f;
    public float throttleEngineBalance = 0.1f;
	
    /// <summary>
    /// Each engine is set up once in Internal_Setup, then gets the full set of throttle and axis
    /// commands on every update.
    /// </summary>
    public FVSObjectInfo[] engines;

    public FStabilizedInputChannel pitch;
    public FStabilizedInputChannel roll;
    public FStabilizedInputChannel yaw;
    public FStabilizedInputChannel throttle;
    /// <summary>
    /// One entry per difficulty mode; FindSettingForDifficulty takes the first whose difficultyMode
    /// matches.
    /// </summary>
    public FVSStabilizationSettings[] settings;
    /// <summary>
    /// Set by ApplyStabilizationSettings; every update stage reads its modes, ranges, multipliers
    /// and PIDs, so it must be non-null once updates run.
    /// </summary>
    public FVSStabilizationSettings actualSetting;
	/// <summary>
	/// Internal_UpdateStabilizer returns at once while this is false; FindSettingForDifficulty sets
	/// it to true.
	/// </summary>
	public bool active;

    /// <summary>
    /// One-shot flag: the next update calls UpdatePids on actualSetting and clears it.
    /// </summary>
    public bool resetPids;
	
    private bool yawPidOn;
    private bool throttlePidOn;
    private float dt;
    private float pitchIn;
    private float rollIn;
    private float yawIn;
    private float throttleIn;
    private float wantedPitch;
    private float wantedRoll;
    private float wantedYaw;
    private float wantedThrottle;
    /// <summary>
    /// Per-axis accumulators that UpdateData zeroes each frame. The rotation and inertia stages add
    /// to the Stab values and HandleInputs sets the User values. Both reach the engines tagged with
    /// different input types.
    /// </summary>
    private float wantedPitchStab;
    private float wantedRollStab;
    private float wantedYawStab;
    private float wantedThrottleStab;
    private float wantedPitchUser;
    private float wantedRollUser;
    private float wantedYawUser;
    private float wantedThrottleUser;
    /// <summary>
    /// Height that the Height throttle mode holds. VarReset resets it to the current height, and
    /// held throttle moves it relative to the current height.
    /// </summary>
    private float tgtHeight;
    private float calHeight;
    private bool heightRec;
    private float throttleOut;
    private float throttlePidOut;

    /// <summary>
    /// Rigidbody velocity and angular velocity expressed in this transform's local axes, so
    /// components follow the vehicle's own orientation.
    /// </summary>
    private Vector3 normVelocity;
    private Vector3 angularVelocity;
    private Vector3 rigidPosition;
    private Vector3 localRotation;
    private float magnitude2d;
    private float magnitude3d;
    private Vector3 velocity2d;
    private Vector3 transformPosition;

    public Vector3 actualRigidVel;

    //Vehicle info
    protected float cGroundHeight;
    protected float cSeaHeight;

    private bool tgtHeightRec;
    /// <summary>
    /// Becomes true once the pitch hold target is captured. It is cleared while pitch input is held
    /// without pitchStabOnInput, and by VarReset, so the next hold captures a new angle.
    /// </summary>
    private bool pitchInputChanged;
    private float pitchTgt;
    private float pitchStabOut;
    private bool rollInputChanged;
    private float rollTgt;
    private float rollStabOut;
    private bool yawInputChanged;
    private float yawTgt;
    private float yawStabOut;
    /// <summary>
    /// True while a throttle hold is running in InertiaStabilization; cleared when throttle input
    /// resumes.
    /// </summary>
    private bool throttleInputChanged;
    
    /// <summary>
    /// Shadows the base property with the same backing field, cast to FVSStabilizationSettings; the
    /// cast yields null for any other settings type.
    /// </summary>
    public FVSStabilizationSettings CurrentSettings { get { return currentSettings as FVSStabilizationSettings; } }

    /// <summary>
    /// Setting the flag first makes SetDifficultyMode and OnDifficultyModeChange ignore difficulty
    /// changes. ApplyStabilizationSettings does not check the flag, so the custom setting still
    /// applies.
    /// </summary>
    public virtual void SetCustomSetting(FVSStabilizationSettings stabSettings){
        customSetting = true;
        ApplyStabilizationSettings(stabSettings);
    }
    
    /// <summary>
    /// The flag must be cleared before SetDifficultyMode, which returns early while it is set.
    /// </summary>
    public virtual void DisableCustomSetting(){
        customSetting = false;
        SetDifficultyMode(MainController.actualDifficulty);
    }

    /// <summary>
    /// Calls the base first so rootRigidbody and thisTransform are stored and events registered,
    /// then sets up every engine and binds each input channel to the controller's player.
    /// </summary>
    protected override void Internal_Setup(Rigidbody _rigidbody, VehicleController cnt)
    {
        base.Internal_Setup(_rigidbody, cnt);

        for (int i = 0; i < engines.Length; i++)
        {
            engines[i].Setup();
        }

        pitch.Setup(cnt.player);
        roll.Setup(cnt.player);
        yaw.Setup(cnt.player);
        throttle.Setup(cnt.player);
    }

    /// <summary>
    /// Array.Find returns the first setting whose difficultyMode equals aMode.
    /// </summary>
    public override StabilizationSettings FindSettingForDifficulty(FDifficultyMode aMode){
        FVSStabilizationSettings newSetting = Array.Find(settings, s => s.difficultyMode == aMode);
        if(newSetting == null){
            Debug.LogError("No setting for difficulty: " + aMode, gameObject);
            // With no match it falls back to the first entry; an empty array leaves the result
            // null.
            if(settings.Length > 0){
                newSetting = settings[0];
            }
        }      
        // A successful difficulty lookup is what enables Internal_UpdateStabilizer.
        active = true;
        return newSetting;
    }

	/// <summary>
	/// Stores the setting in the base, keeps a typed copy of the reference, reports the throttle
	/// mode for this player, and resets PIDs and hold targets through VarReset.
	/// </summary>
	protected override void ApplyStabilizationSettings(StabilizationSettings setting){
		base.ApplyStabilizationSettings(setting);

		actualSetting = setting as FVSStabilizationSettings;

        // The notification needs a player, so it is skipped before setup or for a controller
        // without one.
        if(controller != null && controller.player != null){
            GameController.OnThrottleModeChange(actualSetting.throttleMode, controller.player);
        }
		VarReset();
	}
    
    /// <summary>
    /// Maps localEulerAngles values from 0..360 into a signed range so PIDs see small errors around
    /// zero: 350 becomes -10, while 10 and 180 are unchanged.
    /// </summary>
    private float NiceAngle(float angle){
        if(angle > 180){
            angle -= 360;
        }
        return angle;
    }
	
	/// <summary>
	/// base.CReset reapplies difficulty, which already calls VarReset; this extra call covers the
	/// custom-setting case, where SetDifficultyMode returns early.
	/// </summary>
	public override void CReset(){
		base.CReset();
		
		VarReset();
		
	}

	/// <summary>
	/// Reinitialises the active setting's PIDs and the hold state. Height mode then holds the
	/// current altitude, and each axis recaptures its KeepAngle target on the next update.
	/// </summary>
	public void VarReset(){
		actualSetting.UpdatePids();
		
		throttleInputChanged = false;
		tgtHeight = transform.position.y;
		pitchInputChanged = false;
		rollInputChanged = false;
		yawInputChanged = false;		

	}
	

	/// <summary>
	/// UpdateData must run first: it caches this frame's state and zeroes the accumulators that the
	/// later stages add to. ApplyInputsToEngines must come last, because it sends the finished
	/// totals.
	/// </summary>
	protected override void Internal_UpdateStabilizer()
	{
        if (!active)
        {
            return;
        }
		
        if(resetPids)
        {
            actualSetting.UpdatePids();
            resetPids = false;
        }

		UpdateData();
		HandleInputs();
		HandleRotationStabilization();
		InertiaStabilization();
		ApplyInputsToEngines();
	}

    /// <summary>
    /// Assigns the fixed InputId for each channel; roll reads the Bank input.
    /// </summary>
    public void AutoSetInputs()
    {
        pitch.id = InputId.Pitch;
        roll.id = InputId.Bank;
        yaw.id = InputId.Yaw;
        throttle.id = InputId.Throttle;
    }

    public void SetEnginesInputModsToDefault()
    {
        for (int i = 0; i < engines.Length; i++)
        {
            engines[i].SetDefaultInputMods();
        }
    }

	/// <summary>
	/// Snapshots this frame's inputs and rigidbody state so every later stage works from the same
	/// values.
	/// </summary>
	private void UpdateData()
	{
			actualRigidVel = rootRigidbody.velocity;
		
		dt = Time.deltaTime;
		
		// Example: a raw pitch value of 1 with pitchInputSens 0.4 gives pitchIn 0.4.
		pitchIn	= pitch.input.GetValue()  * pitchInputSens;
		rollIn	= roll.input.GetValue()   * bankInputSens;
		yawIn	= yaw.input.GetValue()    * yawInputSens;
		throttleIn = (throttle.input.GetValue());
		
		rigidPosition = rootRigidbody.position;
		transformPosition = this.transform.position;

		cGroundHeight = controller.groundHeight;
		cSeaHeight = controller.seaHeight;

        // InverseTransformDirection rotates world velocities into local axes, so pitch works on
        // forward speed (z) and roll on sideways speed (x).
        normVelocity = thisTransform.InverseTransformDirection(rootRigidbody.velocity);
		angularVelocity	= thisTransform.InverseTransformDirection(rootRigidbody.angularVelocity);
		
        // Local Euler angles lie in 0..360 and pass through NiceAngle before use as PID
        // measurements.
        localRotation = thisTransform.localEulerAngles;
		
		// Built from local x and z, so magnitude2d is horizontal speed ignoring vertical motion.
		velocity2d		= new Vector2(normVelocity.x,normVelocity.z);
		magnitude2d		= velocity2d.magnitude;
		magnitude3d		= normVelocity.magnitude;
		
		// The stabilization stages use +=, so without this reset the corrections would add up
		// across frames.
		wantedPitchStab = 0;
		wantedPitchUser = 0;
		wantedYawStab = 0;
		wantedYawUser = 0;
		wantedRollStab = 0;
		wantedRollUser = 0;
		wantedThrottleStab = 0;
		wantedThrottleUser = 0;
	}

	
	/// <summary>
	/// Converts each axis input into a target and, depending on the control mode, a PID output,
	/// leaving the results in the User accumulators.
	/// </summary>
	private void HandleInputs()
	{
		float pitchInControl = 0.0f;
		float rollInControl = 0.0f;
		float yawInControl = 0.0f;
		float throttleOut = 0.0f;

		
		// Positive and negative input scale against different range limits. Example: pitchIn 0.4
		// with pitchRange.y 30 gives 12; pitchIn -0.4 with pitchRange.x -20 gives -8, since the
		// limit's absolute value keeps the sign from the input.
		wantedPitch = 0.0f;
		if(pitchIn > 0){
			wantedPitch = (pitchIn) * Mathf.Abs(actualSetting.pitchRange.y);
		}else if(pitchIn < 0){
			wantedPitch = (pitchIn) * Mathf.Abs(actualSetting.pitchRange.x);
		}else{
			// With no input the pitch PID is reset, so tracking starts fresh on the next
			// deflection.
			actualSetting.pitchPID.ResetPID();
		}
		
		wantedRoll = 0.0f;
		if(rollIn > 0){
			wantedRoll = (rollIn) * Mathf.Abs(actualSetting.rollRange.y);
		}else if(rollIn < 0){
			wantedRoll = (rollIn) * Mathf.Abs(actualSetting.rollRange.x);
		}else{
			actualSetting.rollPID.ResetPID();
		}
		
		wantedYaw = 0.0f;
		if(yawIn > 0){
			wantedYaw = (yawIn) * Mathf.Abs(actualSetting.yawRange.y);
		}else if(yawIn < 0){
			wantedYaw = (yawIn) * Mathf.Abs(actualSetting.yawRange.x);
		}else{
			actualSetting.yawPID.ResetPID();
		}
		
		// None passes the scaled input straight through. Angle makes the PID track the wanted
		// angle against the signed local angle. AngularVelocity tracks it against local angular
		// velocity. Pitch uses the x components, roll z and yaw y.
		switch(actualSetting.pitchControlMode)
        {
            case FVSStabilizationSettings.FVSControlMode.None:
                pitchInControl = pitchIn;
			break;
            case FVSStabilizationSettings.FVSControlMode.Angle:
                actualSetting.pitchPID.SetTargetValue(wantedPitch);
                pitchInControl = actualSetting.inputStabilization.x * actualSetting.pitchPID.GetOutput(NiceAngle(localRotation.x), dt);
			break;
            case FVSStabilizationSettings.FVSControlMode.AngularVelocity:
                actualSetting.pitchPID.SetTargetValue(wantedPitch);
				pitchInControl = actualSetting.inputStabilization.x * actualSetting.pitchPID.GetOutput(angularVelocity.x, dt);
			break;
		}
		
		switch(actualSetting.rollControlMode)
        {
            case FVSStabilizationSettings.FVSControlMode.None:
                rollInControl = rollIn;
			break;
            case FVSStabilizationSettings.FVSControlMode.Angle:
                actualSetting.rollPID.SetTargetValue(wantedRoll);
                rollInControl = actualSetting.inputStabilization.z * actualSetting.rollPID.GetOutput(NiceAngle(localRotation.z), dt);
			break;
            case FVSStabilizationSettings.FVSControlMode.AngularVelocity:
                actualSetting.rollPID.SetTargetValue(wantedRoll);
				rollInControl = actualSetting.inputStabilization.z * actualSetting.rollPID.GetOutput(angularVelocity.z, dt);
			break;
		}
		
		switch(actualSetting.yawControlMode)
        {
            case FVSStabilizationSettings.FVSControlMode.None:
                yawInControl = yawIn;
			break;
            case FVSStabilizationSettings.FVSControlMode.Angle:
                actualSetting.yawPID.SetTargetValue(wantedYaw);
                yawInControl = actualSetting.inputStabilization.y * actualSetting.yawPID.GetOutput(NiceAngle(localRotation.y), dt);
			break;
            case FVSStabilizationSettings.FVSControlMode.AngularVelocity:
                actualSetting.yawPID.SetTargetValue(wantedYaw);
				yawInControl = actualSetting.inputStabilization.y * actualSetting.yawPID.GetOutput(angularVelocity.y, dt);
			break;
		}
		
		// Held throttle sets the height target relative to the current height. Example: throttleIn
		// 0.5 with throttleRange.y 10 gives wantedThrottle 5 and a target 5 above the current y.
		wantedThrottle = 0.0f;
		if(throttleIn > 0){
			wantedThrottle = (throttleIn) * Mathf.Abs(actualSetting.throttleRange.y);
			tgtHeight = transformPosition.y + (wantedThrottle);
			tgtHeightRec =  false;
		}
		else if(throttleIn <0){
			wantedThrottle = (throttleIn) * Mathf.Abs(actualSetting.throttleRange.x);
			tgtHeight = transformPosition.y + (wantedThrottle);
			tgtHeightRec =  false;
		}
		
		// With throttle released the target is not moved here; the Height hold in
		// InertiaStabilization works against it.
		if(throttleIn==0){
			throttleOut = 0;
			if(tgtHeightRec){
				tgtHeightRec =  false;
				tgtHeight = transformPosition.y;
			}
		}
		
		// Each mode produces throttleOut from a different measurement: None passes input through,
		// Height tracks tgtHeight against position y, and Velocity tracks wantedThrottle against
		// local vertical velocity.
		switch(actualSetting.throttleStabMode)
        {
            case FVSStabilizationSettings.FVSThrottleStabMode.None:
                throttleOut = throttleIn;
			break;
            case FVSStabilizationSettings.FVSThrottleStabMode.Height:
               
				if(throttleIn != 0)
                {    
                     actualSetting.throttlePID.SetTargetValue(tgtHeight);    
					throttleOut = actualSetting.throttlePID.GetOutput(transformPosition.y, dt);
				}
				else if (!tgtHeightRec)
                {
                    actualSetting.throttlePID.SetTargetValue(tgtHeight);
                    actualSetting.throttlePID.GetOutput(transformPosition.y, dt);
					throttleOut = 0;
				}

			break;
            case FVSStabilizationSettings.FVSThrottleStabMode.Velocity:       
                actualSetting.throttlePID.SetTargetValue(wantedThrottle);			
				throttleOut = actualSetting.throttlePID.GetOutput(normVelocity.y, dt);
			break;
            case FVSStabilizationSettings.FVSThrottleStabMode.HeightRange:       
				// Adds its result straight to wantedThrottleStab; throttleOut keeps its initial 0.
				ThrottleStab_HeightRange();
			break;
            case FVSStabilizationSettings.FVSThrottleStabMode.SimpleO1:
                // Treats throttle as a centred lever with a dead zone from 0.4 to 0.6. Example:
                // 0.8 maps to (0.2 / 0.4) = 0.5 of throttleRange.y, and 0.2 maps to 0.5 of
                // throttleRange.x, here without taking the absolute value.
                if (throttleIn >= 0.6f)
                {
                    wantedThrottle = ((throttleIn - 0.6f) / (0.4f)) * actualSetting.throttleRange.y;
                    actualSetting.throttlePID.SetTargetValue(wantedThrottle);
                    throttleOut = actualSetting.throttlePID.GetOutput(normVelocity.y, dt);
                }
                else if (throttleIn <= 0.4f)
                {
                    wantedThrottle = ((0.4f - throttleIn) / (0.4f)) * actualSetting.throttleRange.x;
                    actualSetting.throttlePID.SetTargetValue(wantedThrottle);
                    throttleOut = actualSetting.throttlePID.GetOutput(normVelocity.y, dt);
                }
                else
                {
                    // Inside the dead zone there is no user throttle; InertiaStabilization holds
                    // vertical velocity at zero instead.
                    throttleOut = 0f;
                }
                break;
		}
		

		 // Whatever the mode, an axis with no input sends no user command; holding that axis is
		 // left to HandleRotationStabilization.
		 if(pitchIn == 0)
			pitchInControl = 0;
		if(rollIn == 0)
			rollInControl = 0;
		if(yawIn == 0)
			yawInControl = 0;
		
		wantedPitchUser = pitchInControl;
		wantedRollUser = rollInControl;
		wantedYawUser = yawInControl;
		wantedThrottleUser = throttleOut;
	}
	
	/// <summary>
	/// For each axis, runs the rotation PID while input is idle, or also during input when the
	/// setting's StabOnInput flag is on. The result is scaled by rotationStabilization and added to
	/// the Stab accumulator.
	/// </summary>
	private void HandleRotationStabilization()
	{
        float pitchAngleOut = 0.0f;
		float rollAngleOut = 0.0f;
		float yawAngleOut = 0.0f;

		
        if (pitchIn == 0 || actualSetting.pitchStabOnInput)
        {
			// The first frame of a hold captures the current angle as the KeepAngle target. With
			// StabOnInput on, the flag stays set during input, so the target stays at the angle
			// where stabilization began.
			if(!pitchInputChanged){
				pitchInputChanged = true;
				pitchTgt = NiceAngle(localRotation.x);
                // KeepAngle gets a full reset for its new target; other modes only clear the
                // integral term.
                if (actualSetting.pitchStabMode == FVSStabilizationSettings.FSVStabilizationMode.KeepAngle)
                {
                    actualSetting.rotXPID.ResetPID();
                }
                else
                {
                    actualSetting.rotXPID.ResetPIDIntegral();
                }
			}
            // ReCenterAngle drives the angle to 0, KeepAngle to the captured angle, and
            // CancelAngularVelocity drives local angular velocity to 0.
            switch (actualSetting.pitchStabMode)
            {
                case FVSStabilizationSettings.FSVStabilizationMode.None:
                    pitchAngleOut = 0f;
                    break;
                case FVSStabilizationSettings.FSVStabilizationMode.ReCenterAngle:
                    actualSetting.rotXPID.SetTargetValue(0f);
                    pitchAngleOut = actualSetting.rotXPID.GetOutput(NiceAngle(localRotation.x), dt);
                    break;
                case FVSStabilizationSettings.FSVStabilizationMode.KeepAngle:
                    actualSetting.rotXPID.SetTargetValue(pitchTgt);
                    pitchAngleOut = actualSetting.rotXPID.GetOutput(NiceAngle(localRotation.x), dt);
                    break;
                case FVSStabilizationSettings.FSVStabilizationMode.CancelAngularVelocity:
                    actualSetting.rotXPID.SetTargetValue(0);
                    pitchAngleOut = actualSetting.rotXPID.GetOutput(angularVelocity.x, dt);
                    break;
            }
		}else{// reset input saving values
		    // Clearing the flag makes the next idle frame recapture the target, and the PID
		    // restarts from reset.
		    pitchInputChanged = false;
		    pitchTgt = 0;
            actualSetting.rotXPID.ResetPID();
		}
		
        wantedPitchStab += actualSetting.rotationStabilization.x * pitchAngleOut;
		
        // Roll and yaw repeat the pitch logic, using localRotation.z with rotZPID and
        // localRotation.y with rotYPID.
        if (rollIn == 0 || actualSetting.rollStabOnInput)
        {


			if(!rollInputChanged){
				rollInputChanged = true;
				rollTgt = NiceAngle(localRotation.z);
                if (actualSetting.rollStabMode == FVSStabilizationSettings.FSVStabilizationMode.KeepAngle)
                {
                    actualSetting.rotZPID.ResetPID();
                }
                else
                {
                    actualSetting.rotZPID.ResetPIDIntegral();
                }
			}
            switch (actualSetting.rollStabMode)
            {
                case FVSStabilizationSettings.FSVStabilizationMode.None:
                    rollAngleOut = 0f;
                    break;
                case FVSStabilizationSettings.FSVStabilizationMode.ReCenterAngle:
                    actualSetting.rotZPID.SetTargetValue(0f);
                    rollAngleOut = actualSetting.rotZPID.GetOutput(NiceAngle(localRotation.z), dt);
                    break;
                case FVSStabilizationSettings.FSVStabilizationMode.KeepAngle:
                    actualSetting.rotZPID.SetTargetValue(rollTgt);
                    rollAngleOut = actualSetting.rotZPID.GetOutput(NiceAngle(localRotation.z), dt);
                    break;
                case FVSStabilizationSettings.FSVStabilizationMode.CancelAngularVelocity:
                    actualSetting.rotZPID.SetTargetValue(0);
                    rollAngleOut = actualSetting.rotZPID.GetOutput(angularVelocity.z, dt);
                    break;
            }
		}else{// reset input saving values
			rollInputChanged = false;
			rollTgt = 0;
            actualSetting.rotZPID.ResetPID();
		}
		
		wantedRollStab += actualSetting.rotationStabilization.z * rollAngleOut;
		
		if(yawIn == 0 || actualSetting.yawStabOnInput){

			if(!yawInputChanged){
				yawInputChanged = true;
				yawTgt = NiceAngle(localRotation.y);
                if (actualSetting.yawStabMode == FVSStabilizationSettings.FSVStabilizationMode.KeepAngle)
                {
                    actualSetting.rotYPID.ResetPID();
                }
                else
                {
                    actualSetting.rotYPID.ResetPIDIntegral();
                }
			}
            switch (actualSetting.yawStabMode)
            {
                case FVSStabilizationSettings.FSVStabilizationMode.None:
                    yawAngleOut = 0f;
                    break;
                case FVSStabilizationSettings.FSVStabilizationMode.ReCenterAngle:
                    actualSetting.rotYPID.SetTargetValue(0f);
                    yawAngleOut = actualSetting.rotYPID.GetOutput(NiceAngle(localRotation.y), dt);
                    break;
                case FVSStabilizationSettings.FSVStabilizationMode.KeepAngle:
                    actualSetting.rotYPID.SetTargetValue(yawTgt);
                    yawAngleOut = actualSetting.rotYPID.GetOutput(NiceAngle(localRotation.y), dt);
                    break;
                case FVSStabilizationSettings.FSVStabilizationMode.CancelAngularVelocity:
                    actualSetting.rotYPID.SetTargetValue(0);
                    yawAngleOut = actualSetting.rotYPID.GetOutput(angularVelocity.y, dt);
                    break;
            }
		}else{// reset input saving values
			yawInputChanged = false;
			yawTgt = 0;
            actualSetting.rotYPID.ResetPID();
		}
		
		wantedYawStab += actualSetting.rotationStabilization.y * yawAngleOut;
	}
	
	private float wantedInertiaMultiplier;
	
	/// <summary>
	/// Brakes local linear drift. Forward and sideways speed feed the pitch and roll stabilization,
	/// and vertical motion feeds throttle stabilization according to the throttle mode.
	/// </summary>
	private void InertiaStabilization()
	{
		float pitchLinearVelOut = 0;
		float rollLinearVelOut = 0;
		float yawLinearVelOut = 0;
		
		// Example: magnitude2d 15 with maxVelocityMagnitude 30 gives 0.5, halving the braking.
		wantedInertiaMultiplier = 1;
        if (actualSetting.intertiaStabProportialToSpeed)
        {
			// Makes braking weaker as speed rises. At maxVelocityMagnitude it is 0, and above that
			// it stays 0. A max of zero divides by zero and can give NaN.
			wantedInertiaMultiplier = Mathf.Max(0f, 1 - (magnitude2d / actualSetting.maxVelocityMagnitude));
		}

        // With no pitch input the PID aims for zero forward speed. During input its target equals
        // the measured speed, so the user is not braked.
        if (pitchIn == 0)
            actualSetting.velZPID.SetTargetValue(0);
        else
            actualSetting.velZPID.SetTargetValue(normVelocity.z);

        // A zero multiplier skips the PID call, so its state is not advanced.
        if (actualSetting.inertiaStabilization.z != 0)
            pitchLinearVelOut = actualSetting.velZPID.GetOutput(normVelocity.z, dt);

        pitchLinearVelOut *= actualSetting.inertiaStabilization.z * wantedInertiaMultiplier;
		wantedPitchStab += pitchLinearVelOut;
        
        // Same scheme for roll against local sideways speed (x).
        if (rollIn == 0)
            actualSetting.velXPID.SetTargetValue(0);
        else
            actualSetting.velXPID.SetTargetValue(normVelocity.x);

        if (actualSetting.inertiaStabilization.x != 0)
			rollLinearVelOut = actualSetting.velXPID.GetOutput(normVelocity.x, dt);

        rollLinearVelOut *= actualSetting.inertiaStabilization.x * wantedInertiaMultiplier;
        wantedRollStab += rollLinearVelOut;
		
		
		// yawLinearVelOut here carries the vertical correction that ends in wantedThrottleStab.
		switch(actualSetting.throttleStabMode)
        {
            case FVSStabilizationSettings.FVSThrottleStabMode.None:
                yawLinearVelOut = 0;
			break;
            case FVSStabilizationSettings.FVSThrottleStabMode.Height:
                actualSetting.velYPID.SetTargetValue(0);
				// The measurement is the offset from the target height against a target of 0.
				// Example: 2 above tgtHeight feeds 2 to velYPID.
				if(throttleIn == 0){
					wantedThrottle =  transformPosition.y - tgtHeight;
                    yawLinearVelOut = actualSetting.inertiaStabilization.y * actualSetting.velYPID.GetOutput(wantedThrottle, dt);
					if(!throttleInputChanged){
						throttleInputChanged = true;
					}
				}else{
					wantedThrottle =  0f;
                    actualSetting.velYPID.ResetPID();
					throttleInputChanged = false;
					yawLinearVelOut = 0;
				}
			break;
            // Released throttle holds vertical velocity at zero. While throttle is held the target
            // follows the measured velocity and no correction is sent.
            case FVSStabilizationSettings.FVSThrottleStabMode.Velocity:
                if(throttleIn == 0){
                    actualSetting.velYPID.SetTargetValue(0);
                    yawLinearVelOut = actualSetting.inertiaStabilization.y * actualSetting.velYPID.GetOutput(normVelocity.y, dt);
					if(!throttleInputChanged){
						throttleInputChanged = true;
					}
				}else{
                    actualSetting.velYPID.SetTargetValue(normVelocity.y);
					yawLinearVelOut = 0;
					throttleInputChanged = false;
				}
			break;
            // HeightRange adds its correction in ThrottleStab_HeightRange during HandleInputs, so
            // nothing is added here.
            case FVSStabilizationSettings.FVSThrottleStabMode.HeightRange:       
			break;
            // The hold runs only inside the 0.4..0.6 dead zone, bounds included; outside it the
            // PID is reset.
            case FVSStabilizationSettings.FVSThrottleStabMode.SimpleO1:
                if (throttleIn >= 0.4f && throttleIn <= 0.6f)
                {
                    actualSetting.velYPID.SetTargetValue(0);
                    yawLinearVelOut = actualSetting.inertiaStabilization.y * actualSetting.velYPID.GetOutput(normVelocity.y, dt);
                    if (!throttleInputChanged)
                    {
                        throttleInputChanged = true;
                    }
                }
                else
                {
                    yawLinearVelOut = 0;
                    actualSetting.velYPID.ResetPID();
					throttleInputChanged = false;
				}
			break;
		}
		
		wantedThrottleStab += yawLinearVelOut;
    }
    
    /// <summary>
    /// For every engine: clears its modifiers, applies throttle, pitch, bank and yaw, each as a
    /// user and a stabilization value, then updates its output. An empty engines array sends
    /// nothing.
    /// </summary>
    private void ApplyInputsToEngines()
    {
        for (int i = 0; i < engines.Length; i++)
        {
            engines[i].ResetModifiers();

            // A NaN is replaced in the field itself, so the zero also goes to the remaining
            // engines and stays until UpdateData or HandleInputs writes the field again.
            if(float.IsNaN(wantedThrottleUser)){
                wantedThrottleUser = 0;
            }
            engines[i].SetThrottle(wantedThrottleUser, throttleEngineBalance, FVSInputType.User);

            if (float.IsNaN(wantedThrottleStab))
            {
                wantedThrottleStab = 0;
            }
            engines[i].SetThrottle(wantedThrottleStab, throttleEngineBalance, FVSInputType.Stab);

            if(float.IsNaN(wantedPitchUser)){
                wantedPitchUser = 0;
            }

            if (float.IsNaN(wantedPitchStab))
            {
                wantedPitchStab = 0;
            }
            engines[i].ApplyInput(InputId.Pitch, wantedPitchUser, pitchEngineBalance, FVSInputType.User);
            engines[i].ApplyInput(InputId.Pitch, wantedPitchStab, pitchEngineBalance, FVSInputType.Stab);
            
            if(float.IsNaN(wantedRollUser)){
                wantedRollUser = 0;
            }

            if (float.IsNaN(wantedRollStab))
            {
                wantedRollStab = 0;
            }
            engines[i].ApplyInput(InputId.Bank, wantedRollUser, rollEngineBalance, FVSInputType.User);
            engines[i].ApplyInput(InputId.Bank, wantedRollStab, rollEngineBalance, FVSInputType.Stab);

            if(float.IsNaN(wantedYawUser)){
                wantedYawUser = 0;
            }

            if (float.IsNaN(wantedYawStab))
            {
                wantedYawStab = 0;
            }
            engines[i].ApplyInput(InputId.Yaw, wantedYawUser, yawEngineBalance, FVSInputType.User);
            engines[i].ApplyInput(InputId.Yaw, wantedYawStab, yawEngineBalance, FVSInputType.Stab);
            
            engines[i].UpdateOutput();
        }
    }
    
    private void PassTroughControls(){
		float pitchInControl = 0.0f;
		float rollInControl = 0.0f;
		float yawInControl = 0.0f;
        float throttleInControl = 0.0f;

		pitchInControl = pitch.input.GetValue() * pitchInputSens;
		rollInControl = roll.input.GetValue() * bankInputSens;
		yawInControl = yaw.input.GetValue() * yawInputSens;
        throttleInControl = throttle.input.GetValue();
		
		wantedPitchUser = pitchInControl;
		wantedRollUser = rollInControl;
		wantedYawUser = yawInControl;
        wantedThrottleUser = throttleInControl;
	}
	
	/// <summary>
	/// Tracks a height offset from calHeight with velYPID against position y. Because
	/// wantedThrottleStab was zeroed in UpdateData and InertiaStabilization adds nothing in this
	/// mode, this is the only throttle stabilization term.
	/// </summary>
	private void ThrottleStab_HeightRange(){
		float throttleInControl = throttle.input.GetValue();
		float yawLinearVelOut = 0.0f;
		
		// The channel value is read again unscaled. Example: input 0.5 with throttleRange.y 10
		// targets calHeight + 5.
		wantedThrottle =  calHeight + ((throttleInControl) * actualSetting.throttleRange.y);
        actualSetting.velYPID.SetTargetValue(wantedThrottle);
		throttlePidOut = actualSetting.velYPID.GetOutput(transformPosition.y, dt);
        yawLinearVelOut = actualSetting.inertiaStabilization.y * throttlePidOut;

		wantedThrottleStab += yawLinearVelOut;
	}
}
