/*
 * Extends the OVR camera rig with switches for rotation and position tracking, per-axis rotation
 * limits and an optional offset rotation. Unless fixedSetup is set, Start applies the tracking
 * locks and works out whether this rig is the main camera or should point mainCamera at the
 * scene's FMenuCamera. Each frame, Update drives the rig through MainUpdate, and UpdateAnchors
 * post-processes the eye anchor rotations. Rigs marked isInGameCamera subscribe to the game follow
 * camera's update event.
 */
using FExtensions;
using UnityEngine;

public class FCameraOVR : OVRCameraRig
{
    public bool useRotLimits = true;
    public Vector2 xRotAngles = new Vector2(-25, 25);
    public Vector2 zRotAngles = new Vector2(-25, 25);
    public Vector2 yRotAngles = new Vector2(-25, 25);
    
    public bool isInGameCamera;
    public bool fixedSetup;
    public bool lockRot;
    public bool lockPosTrack;
    

    public bool isMainCamera;
    public GameObject mainCamera;
    public bool applyOffsetRotation;

    FGameCameraFollow fGameCameraFollow;


    private float angle;

    protected override void Awake()
    {
        base.Awake();        
        if (isInGameCamera)
            RegisterEvents();
    }

    protected override void Start()
    {
        base.Start();

        if (fixedSetup) return;
        

        rotationEnable = !lockRot;
        positionTrackerEnable = !lockPosTrack;


        // The rig counts as main when it has no parent or its parent has an FMenuCamera. Otherwise
        // mainCamera is taken from any FMenuCamera in the scene and stays unset if there is none.
        FMenuCamera menuCameraParent = null;
        FGameCamera gameCameraParent = null;
        GameObject parentCamera = null;

        var parent = this.gameObject.transform.parent;
        if(parent != null)
        {
            parentCamera = parent.gameObject;
            if(parentCamera != null)
            {
                menuCameraParent = parentCamera.GetComponent<FMenuCamera>();
            }
        }

        isMainCamera = parentCamera == null || menuCameraParent != null || gameCameraParent != null;

        if(isMainCamera)
        {
            mainCamera = this.gameObject;
        }
        else
        {
            var mdir = GameObject.FindObjectOfType<FMenuCamera>();
            if(mdir != null)
                mainCamera = mdir.gameObject;          
        }
        

    }

    private void OnDestroy()
    {
        if (fGameCameraFollow != null)
            DeregisterEvents();
    }


    private bool eventsRegistered;

    public void SetIsInGameCamera()
    {
        isInGameCamera = true;
        RegisterEvents();
    }

    /// <summary>
    /// Guarded by eventsRegistered so repeated calls subscribe once. When no FGameCameraFollow
    /// exists yet, the flag stays false, so a later SetIsInGameCamera can retry.
    /// </summary>
    private void RegisterEvents()
    {
        if (eventsRegistered)
            return;

        if (fGameCameraFollow == null)
            fGameCameraFollow = FindObjectOfType<FGameCameraFollow>();

        if (fGameCameraFollow == null)
            return;

        eventsRegistered = true;

        fGameCameraFollow.onCameraUpdate += OnGameCameraUpdate;
    }

    private void DeregisterEvents()
    {
        if (!eventsRegistered)
            return;

        eventsRegistered = false;

        if (fGameCameraFollow != null)
        {
            fGameCameraFollow.onCameraUpdate -= OnGameCameraUpdate;
        }
    }

    private void OnGameCameraUpdate(float dt)
    {
    }


    protected override void Update()
    {
        MainUpdate(Time.deltaTime);
    }

    /// <summary>
    /// With lockRot set, the base anchor rotations are left untouched. Limits apply only to
    /// non-main rigs, and the offset is applied after the clamp, so the rig's local rotation is
    /// added on top of the limited head pose.
    /// </summary>
    public override void UpdateAnchors()
    {
        base.UpdateAnchors();

        if (lockRot) return;

        if (!isMainCamera && useRotLimits)
        {
            leftEyeAnchor.rotation =  leftEye.orientation.Clamp(xRotAngles, yRotAngles, zRotAngles);
            rightEyeAnchor.rotation = rightEye.orientation.Clamp(xRotAngles, yRotAngles, zRotAngles);
        }

        if (applyOffsetRotation)
        {
            Quaternion offsetQ = transform.localRotation;

            leftEyeAnchor.rotation = offsetQ * leftEyeAnchor.rotation;
            rightEyeAnchor.rotation = offsetQ * rightEyeAnchor.rotation;
        }
    }

    /// <summary>
    /// Keeps lockRot and the base rotationEnable in step, so disabling tracking also skips the
    /// limit and offset steps in UpdateAnchors.
    /// </summary>
    public void SetRotationTracked(bool enable)
    {
        lockRot = !enable;
        rotationEnable = enable;
    }

    public void SetPositionTracked(bool enable)
    {
        lockPosTrack = !enable;
        positionTrackerEnable = enable;
    }
}
