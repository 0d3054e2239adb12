using UnityEngine;
using System;

/// <summary>
/// Used to create a FollowCamera, that can be orbitted around, has a baseFov and maxFov, and can be banked in
/// </summary>
public class FGameCameraFollow : FGameCamera
{
    /// <summary>
    /// ADDITIONAL_SETTINGS
    /// </summary>
    public float heightDamping = 2f;	//"Height Damping" Determines how fast the camera will react to height changes (set to 0 for no effect)
    /// <summary>
    /// ADDITIONAL_SETTINGS
    /// </summary>
    public float rotationDamping = 3f;	//"Rotation Damping" Determines how fast the camera will react to rotation changes (set to 0 for no effect)
    /// <summary>
    /// ADDITIONAL_SETTINGS
    /// </summary>
    public bool enableOrbit;	//If enabled, when orbitting, the camera will rotate around the target
    /// <summary>
    /// Input Id for Orbit X Axis
    /// </summary>
    public InputId xOrbitInputId;
    /// <summary>
    /// Input Id for Orbit Y Axis
    /// </summary>
    public InputId yOrbitInputId;
    /// <summary>
    /// Input Channel for Orbit X Axis
    /// </summary>
    public FInputChannel xOrbitInput;
    /// <summary>
    /// Input Channel for Orbit Y Axis
    /// </summary>
    public FInputChannel yOrbitInput;
    /// <summary>
    /// ADDITIONAL_SETTINGS
    /// </summary>
    public float ySpeed = 120.0f;	//"Y rotation Speed" Vertical orbitting rotation speed
    /// <summary>
    /// ADDITIONAL_SETTINGS
    /// </summary>
    public float yMinLimit = -20f;	//"Min Tilt Angle" Bottom rotation limit
    /// <summary>
    /// ADDITIONAL_SETTINGS
    /// </summary>
    public float yMaxLimit = 80f;	//"Max Tilt Angle" Upper rotation limit
    /// <summary>
    /// ADDITIONAL_SETTINGS
    /// </summary>
    public float xSpeed = 250.0f;	//"X rotation Speed" Horizontal orbitting rotation speed
    /// <summary>
    /// Input Id for the event to reset orbit position
    /// </summary>
    public InputId orbitDisableInputId;
    /// <summary>
    /// Action delegate whenever Camera Watch is updated
    /// </summary>
    public Action<float> onCameraUpdate;
    /// <summary>
    /// How the Camera Update is handled. FixedUpdate should be used whenever the Camera Follows a moving object w/ Rigidbody
    /// </summary>
    public FUpdateType updateType;
    /// <summary>
    /// How the Camera Position is Update (Lerp, Slerp or MoveTo)
    /// </summary>
    public FLerpType lerpType;
    /// <summary>
    /// How the Camera Rotation is Update (Lerp, Slerp or MoveTo)
    /// </summary>
    public FLerpType rotLerpType;
    ///<summary>
    /// The delta time used for movement, usually unityDeltaTime so it reacts better to changes in FramesPerSecond, but can also use superDeltaTime for updates affected by Game Speed
    /// </summary>
    public FDeltaTimeType deltaTimeType;
    FInputChannel input;
    float wantedRotationAngle;
    float wantedHeight;
    float currentRotationAngle;
    float currentHeight;
    Quaternion currentRotation;
    Vector3 wantedPosition;
    InputDelegate dg;
    public Vector3 targetLookAtOffset;
    public float damping = 5f;
    public bool smoothRotation = true;
    public float bumperDistanceCheck = 2.5f;
    public float bumperCameraHeight = 1f;
    public Vector3 bumperRayOffset;
    public LayerMask bumperLayerMask;
    public float hitOffset = 1f;
    /// <summary>
    /// ADDITIONAL_SETTINGS
    /// </summary>
    public bool ignorePitchMode;	//If enabled, Follow Position won't be affected by Power Slide
    RaycastHit hit;
    Vector3 back;
    Vector3 up;
    Vector3 down;
    /// <summary>
    /// True while the orbit rotation is applied
    /// </summary>
    bool orbitStatus;
    /// <summary>
    /// MaxFov - MinFov
    /// </summary>
    float fovRange;
    public Vector3 velVector = Vector3.zero;
    public float maxVelMag = 30f;
    public float minVelMag = 5f;
    public float minRotDiff = 10f;
    public float maxRotDiff = 60f;
    float diffAngle;
    float diffAngleNorm;
    public Vector3 velocityMagnitudeMultiplier;
    /// <summary>
    /// Used to lerp FOV during game from minFov to maxFov, depending on angle difference and velocity
    /// </summary>
    float aFov;
    public float fovLerpSpeed = 3f;
    public float VelMod = 1f;
    public float AngMod = 1f;
    public bool useRayCheck = true;
    public float rayCheckDist = 0.7f;
    public float rayCheckDistUp = 0.7f;
    public float rayCheckDistDown = 0.7f;
    Vector3 normalizedVelocityVector = Vector3.zero;
    Vector3 targetVel = Vector3.zero;
    Vector3 lastTargetPosition = Vector3.zero;
    public bool extraTerrainCheck;
    int terrainLayer;
    public bool moveTowards;
    /// <summary>
    /// If enabled, orbit rotation will be reset whenever camera enters insideBehaviour Collider
    /// </summary>
    public bool insideBehaviour;
    float vDeltaTime;
    /// <summary>
    /// If TRUE, banking will be enabled or disabled from the static MainController settings
    /// </summary>
    public bool useStaticSettingForBankMode = false;
    /// <summary>
    /// If TRUE, FOV will be set from the static MainController settings
    /// </summary>
    public bool useStaticSettingForFOV = false;
    /// <summary>
    /// If TRUE, camera roll (z rotation) is removed
    /// </summary>
    public bool ignoreBankMode;
    bool rayCheckHitted;
    float calculateCamPositionTime;
    Vector3 fixedPos;
	// Actual Targeting Stuff
	Vector3 actualTargetForward;
	Vector3 actualTargetPosition;
	Vector3 thisTransformPosition;
    /// <summary>
    /// TEMP!!!!!
    /// </summary>
    public float xAxisInput;
    /// <summary>
    /// TEMP!!!!!
    /// </summary>
    public float yAxisInput;
    bool oS;
    /// <summary>
    /// Current orbit rotation angles
    /// </summary>
    float x;
    float y;
    /// 
    /// Sets this camera's target to the passed field
    public override void SetTarget(FCameraTargetInfo tgt)
    {
        base.SetTarget(tgt);
        if (tgt != null && tgt.targetTransform != null)
        {

        }
    }
    /// 
    /// Called when Camera is Instantiated
    public override void Start()
    {
        base.Start();
        if (extraTerrainCheck)
        {
            terrainLayer = LayerMask.NameToLayer("Terrain");
        }
        if (enableOrbit && (MainController.inputController != null))
        {
            xOrbitInput = MainController.inputController.GetInput(xOrbitInputId);
            yOrbitInput = MainController.inputController.GetInput(yOrbitInputId);
            SetupInput();
        }
        if (thisRigidbody == null)
        {
            Debug.LogError("FgameCamera with no rigidbody " + gameObject.name, this);
        }
        // The handler is removed again in OnDestroy so the static event does not keep a dead
        // camera.
        MainController.onCameraSettingsUpdate += SettingsUpdate;
        // Applied once now so the static settings hold before the first change event.
        SettingsUpdate();
    }
    /// 
    /// Resets Action Delegates
    public override void OnDestroy()
    {
        base.OnDestroy();
        onCameraUpdate = null;
        xOrbitInput = null;
        yOrbitInput = null;
        MainController.onCameraSettingsUpdate -= SettingsUpdate;
    }
    /// <summary>
    /// Communicates with MainController to set up FGameCameraFollow additional settings
    /// </summary>
    void SettingsUpdate()
    {
        if (useStaticSettingForBankMode)
        {
            ignoreBankMode = !MainController.followCameraBankMode;
        }
        if (useStaticSettingForFOV)
        {
            SetFOV(MainController.fpvCameraFov);
        }
    }
    /// 
    /// Setups orbit input
    public void SetupInput()
    {
        if (MainController.inputController != null)
        {
            input = MainController.inputController.GetInput(orbitDisableInputId);
        }
        if (input != null)
        {
            dg = new InputDelegate(OnResetOrbitInput);
            input.RegisterDelegate(dg);
        }
    }
    /// 
    /// Function to reset orbit input
    public void OnResetOrbitInput(float fValue)
    {
        if (fValue > 0f)
        {
            orbitStatus = false;
            // The reset recomputes the position from the current camera angles, since orbitStatus
            // is now false.
            wantedPosition = Orbit();
        }
    }
    /// 
    /// This event is called after all Updates are performed, useful to adjust little details that must be checked before rendering
    void LateUpdate()
    {
        // Only the one update callback matching updateType moves the camera, so Move runs once per
        // step.
        if (updateType != FUpdateType.LateUpdate)
        {
            return;
        }
        Move();
    }
    /// <summary>
    /// Called whenever physics are updated
    /// </summary>
    void FixedUpdate()
    {
        if (updateType != FUpdateType.FixedUpdate)
        {
            return;
        }
        Move();
    }
    /// 
    /// This event is called every frame (as often as possible)
    void Update()
    {
        if (updateType != FUpdateType.Update)
        {
            return;
        }
        Move();
    }
    /// <summary>
    /// Checks time settings and FPS+Hold functions
    /// </summary>
    public void Move()
    {
        if (!hasTarget)
        {
            return;
        }
        // If the target transform was destroyed, the camera drops its target and stops moving
        // until a new one is set.
        if (actualTarget.targetTransform == null)
        {            
            hasTarget = false;
            return;
        }
        switch (deltaTimeType)
        {
            case FDeltaTimeType.SuperDeltaTime:
                vDeltaTime = FMonoTools.superDeltaTime;
                break;
            case FDeltaTimeType.unityFixedDeltaTime:
                vDeltaTime = Time.fixedDeltaTime;
                break;
            case FDeltaTimeType.unityDeltaTime:
                vDeltaTime = Time.deltaTime;
                break;
            case FDeltaTimeType.unitySmoothDeltaTime:
                vDeltaTime = Time.smoothDeltaTime;
                break;
        }
		// Under FixedUpdate, rigidbody positions are read so the camera matches the physics step
		// rather than the interpolated transform.
		if(updateType == FUpdateType.FixedUpdate && actualTarget.targetRigidbody != null){
			actualTargetForward = actualTarget.targetTransform.forward * lookBackMultiplier;
			actualTargetPosition = actualTarget.targetRigidbody.position;
			thisTransformPosition = thisRigidbody.position;
		}else{
			actualTargetForward = actualTarget.targetTransform.forward * lookBackMultiplier;
			actualTargetPosition = actualTarget.targetTransform.position;
			thisTransformPosition = thisTransform.position;
		}
        if (actualTarget.targetRigidbody != null)
        {
            velVector = actualTarget.targetRigidbody.velocity * lookBackMultiplier;
            normalizedVelocityVector = actualTarget.targetRigidbody.transform.InverseTransformDirection(velVector);
            velVector = actualTarget.targetRigidbody.transform.TransformDirection(Vector3.Scale(normalizedVelocityVector, velocityMagnitudeMultiplier));
        }
        else
        {
            velVector = actualTargetForward;
        }
        // velVector is scaled per local axis and then returned to world space, so the angle
        // compares it with actualTargetForward in the same space.
        diffAngle = Vector3.Angle(actualTargetForward, velVector.normalized);
        // Clamping into [minRotDiff, maxRotDiff] keeps the normalized value in 0..1, e.g. with
        // 10..60 an angle of 35 gives 0.5. Equal limits would divide by zero.
        diffAngle = Mathf.Clamp(Mathf.Abs(diffAngle), minRotDiff, maxRotDiff);
        diffAngleNorm = (diffAngle - minRotDiff) / (maxRotDiff - minRotDiff);
        if (handleFov)
        {
            float modVelMag = Mathf.Abs(velVector.magnitude);
            modVelMag = Mathf.Clamp(modVelMag, minVelMag, maxVelMag);
            // This maps speed to 0..1, e.g. with 5..30 a speed of 17.5 gives 0.5. minVelMag equal
            // to maxVelMag would divide by zero.
            modVelMag = (modVelMag - minVelMag) / (maxVelMag - minVelMag);
            // Angle and speed each add up to half of the FOV range before the modifiers. With both
            // normalized values at 1 and the modifiers at 1, the goal is maxFov. The result eases
            // from the current FOV at vDeltaTime * fovLerpSpeed per step.
            aFov = Mathf.Lerp(GetFOV(), minFOV + (Mathf.Clamp((diffAngleNorm * 0.5f * AngMod) + (modVelMag * 0.5f * VelMod), 0, 1) * (maxFov - minFOV)), vDeltaTime * fovLerpSpeed);            
            SetFOV(aFov);
        }
        if (!ignorePitchMode)
        {
            // In this mode the offset follows the target's full rotation, so pitch and roll move
            // the camera. The other branch flattens forward to keep the height fixed.
            wantedPosition = actualTarget.targetTransform.TransformPoint(0, actualTarget.height, -actualTarget.distance * lookBackMultiplier);
        }
        else
        {
            Vector3 aForward = actualTargetForward;
            // Removing y keeps the follow offset horizontal. The result is not renormalized, so a
            // steep pitch shortens the offset.
            aForward.y = 0f;
            wantedPosition = actualTargetPosition - (aForward * actualTarget.distance);
            wantedPosition.y += actualTarget.height;
        }
        if (enableOrbit && !GameController.gamePaused && xOrbitInput != null && yOrbitInput != null)
        {
            // Once any orbit input is seen, orbitStatus stays true and the orbit position is kept
            // after the input stops, until OnResetOrbitInput clears it.
            if (xOrbitInput.fValue != 0 || yOrbitInput.fValue != 0)
            {
                wantedPosition = Orbit();
                orbitStatus = true;
            }
            else if (orbitStatus)
            {
                wantedPosition = Orbit();
            }
        }
        rayCheckHitted = false;
        // back points from the target toward the wanted camera spot. The ray runs that way for the
        // follow distance plus rayCheckDist.
        back = actualTargetPosition - wantedPosition;
        back.Normalize();
        back *= -1;
        if (useRayCheck && Physics.Raycast(actualTarget.targetTransform.TransformPoint(bumperRayOffset), back, out hit, actualTarget.distance + rayCheckDist, bumperLayerMask.value))
        {
            // Hits on the target itself are ignored so the car body does not pull the camera in.
            if (hit.transform != actualTarget.targetTransform)
            {
                if (extraTerrainCheck && hit.collider.gameObject.layer == terrainLayer)
                {
                    // On terrain, only the height drops to the target's height, and the camera is
                    // not moved forward along the ray.
                    wantedPosition.y = actualTarget.targetTransform.position.y;
                }
                else
                {
                    // The camera is placed hitOffset short of the obstacle, on the target's side
                    // of it.
                    wantedPosition = hit.point - (back * hitOffset);
                    rayCheckHitted = true;
                }
            }
        }
        // The up and down probes run after the obstacle pull-in, so they adjust the final wanted
        // position. Both use rayCheckDist as their length.
        if (useRayCheck && Physics.Raycast(wantedPosition, Vector3.up, out hit, rayCheckDist, bumperLayerMask.value))
        {
            if (hit.transform != actualTarget.targetTransform)
            {
                wantedPosition.y = hit.point.y - rayCheckDistUp;
            }
        }
        if (useRayCheck && Physics.Raycast(wantedPosition, -Vector3.up, out hit, rayCheckDist, bumperLayerMask.value))
        {
            if (hit.transform != actualTarget.targetTransform)
            {
                wantedPosition.y = hit.point.y + rayCheckDistDown;
            }
        }
        if (!positionLock)
        {
            switch (lerpType)
            {
                case FLerpType.Lerp:
                    // vDeltaTime * damping is a per-step fraction, so the easing depends on frame
                    // rate. With MoveTowards, damping instead becomes units per second.
                    thisTransform.position = Vector3.Lerp(thisTransformPosition, wantedPosition, vDeltaTime * damping);
                    break;
                case FLerpType.Slerp:
                    thisTransform.position = Vector3.Slerp(thisTransformPosition, wantedPosition, vDeltaTime * damping);
                    break;
                case FLerpType.MoveTowards:
                    thisTransform.position = Vector3.MoveTowards(thisTransformPosition, wantedPosition, vDeltaTime * damping);
                    break;
                case FLerpType.None:
                    thisTransform.position = wantedPosition;
                    break;
            }
        }
        // The position is re-read after the move so the look rotation uses this step's position.
        thisTransformPosition = thisTransform.position;
        Vector3 localLookAt = actualTarget.targetTransform.TransformPoint(targetLookAtOffset);
        if (!rotationLock)
        {
            Quaternion aRot  = Quaternion.identity;
            switch (rotLerpType)
            {
                case FLerpType.Lerp:
                    // The target's up vector is used as the camera up, so the camera banks with
                    // the vehicle unless ignoreBankMode zeroes the roll below.
                    aRot = Quaternion.LookRotation(localLookAt - thisTransformPosition, actualTarget.targetTransform.up);
                    thisTransform.rotation = Quaternion.Lerp(thisTransform.rotation, aRot, vDeltaTime * rotationDamping);
                    break;
                case FLerpType.Slerp:
                    aRot = Quaternion.LookRotation(localLookAt - thisTransformPosition, actualTarget.targetTransform.up);
                    thisTransform.rotation = Quaternion.Slerp(thisTransform.rotation, aRot, vDeltaTime * rotationDamping);
                    break;
                case FLerpType.None:
                    thisTransform.LookAt(localLookAt);
                    break;
                 case FLerpType.MoveTowards:
                    thisTransform.rotation = Quaternion.LookRotation(localLookAt - thisTransformPosition, actualTarget.targetTransform.up);
                    break;
            }
            if(ignoreBankMode)
            {
                // Zeroing the Euler z removes roll after any blending, so the roll stripped is the
                // one already blended.
                Vector3 aEul = thisTransform.rotation.eulerAngles;
                aEul.z = 0f;
                thisTransform.rotation = Quaternion.Euler(aEul);
            }
        }
        if (onCameraUpdate != null)
        {
            // Listeners get the same delta that drove this step's easing.
            onCameraUpdate(vDeltaTime);
        }
        UpdateHeightFromGround();
    }
    /// 
    /// Calculates orbit rotation and position
    /// Return value is wantedPosition
    public Vector3 Orbit()
    {
        if (thisTransform == null || actualTarget == null || actualTarget.targetTransform == null)
        {
            return Vector3.zero;
        }
        if (!orbitStatus)
        {
            // Entering an orbit starts from the camera's current angles, so the view does not
            // jump.
            Vector3 relativeAngles = (Quaternion.Inverse(actualTarget.targetTransform.rotation) * thisTransform.rotation).eulerAngles;
            x = relativeAngles.y;
            y = relativeAngles.x;
        }
        else
        {
            // The fixed 0.02 factor matches the default physics step, so the orbit rate does not
            // depend on vDeltaTime.
            x += xOrbitInput.fValue * xSpeed * 0.02f;
            y -= yOrbitInput.fValue * ySpeed * 0.02f;
        }
        y = ClampAngle(y, yMinLimit, yMaxLimit);
        Quaternion rotation = Quaternion.Euler(y, x, 0);
        // The orbit offset is in the target's local space, so the orbit turns with the vehicle.
        Vector3 aPos = actualTarget.targetTransform.TransformPoint((rotation * new Vector3(0.0f, 0.0f, -actualTarget.distance)));
        return aPos;
    }
    /// 
    /// Function used to limit angle between set min and max limits
    public virtual float ClampAngle(float angle, float min, float max)
    {
        // This wraps by a single 360 only, e.g. 370 becomes 10 and -370 becomes -10, before
        // clamping to [min, max].
        if (angle < -360)
        {
            angle += 360;
        }
        if (angle > 360)
        {
            angle -= 360;
        }
        return Mathf.Clamp(angle, min, max);
    }
}
