using UnityEngine;

public class FScenarioCameraBase : MonoBehaviour
{
    public string cameraName;
    public float minCameraTime = 2f;
    public bool privateRenderTexture;

    public int cameraImportance = 0;

    public FLayerMaskType lineCastMask_type = FLayerMaskType.ScenarioCameraRayMask;
    protected LayerMask lineCastMask;

    //Render Texture Vars
    public int renderTexture_width = 256;
    public int renderTexture_heigth = 256;
    public int renderTexture_depth = 1;
    public RenderTextureFormat renderTexture_format = RenderTextureFormat.ARGB32;

    //main var

    /// <summary>
    /// Contains the component Camera reference generated when this camera was instantiated 
    /// </summary>
    public Camera thisCamera;
    /// <summary>
    /// Contains the component Transform reference of this camera
    /// </summary>
    public Transform thisTransform;
    public AudioListener thisAudioListener;
    /// <summary>
    /// Camera used in final render with its matching render texture
    /// </summary>
    public RenderTexture renderTexture;

    /// <summary>
    /// If True, this camera is enabled and used for special chromatic effects that will be displayed to final monitor screen
    /// </summary>
    public bool isActive;
    /// <summary>
    /// Current followed target by this camera
    /// </summary>
    public Transform actualTarget;
    /// <summary>
    /// Check is followed target is actually inside this camera view frustrum, and distance between this camera and the target
    /// </summary>
    /// 
    public bool target_isInCameraSpace;
    /// <summary>
    /// If False, a vector will be casted from this camera to the target, in order to check if target is in direct view and not obstructed, and the result will update this value
    /// </summary>
    public bool target_isVisible;
    /// <summary>
    /// If True, this camera is used directly in final render, if False, this camera will only be used for special chromatic effects
    /// </summary>
    public bool directMode;
    /// <summary>
    /// If True, an extra Camera Component will be created and the RenderTexture that will be assigned to this object will render in a texture with the name of this element
    /// </summary>
    public bool renderTextureMode;
    /// <summary>
    /// A Render Texture will be created when this class is setup, and this camera will render the frame to that texture
    /// </summary>
    public Camera renderTextureCamera;
   
    protected bool eventsRegistered;
     /// <summary>
     /// Where the target was first visible on screen, Coordinates relativePosition on a SCREEN YXZ space values where:
     /// z = distance
     /// x = target.x - 0.5f, so a positive value means target is right of camera in its2d Space
     /// y = target.y - 0.5f, so a positive value means the target is above this camera in its 2dScreen Space
     /// </summary>
    private Vector3 enterVisibleScreenPos;
    public bool targetEnterScreensFrom;
    /// <summary>
    /// Relative visual values in RELATION with the current target, React with none values if no target of if target not in visible object space fails, Coordinates relativePosition on a SCREEN YXZ space values where:
    /// z = distance
    /// x = target.x - 0.5f, so a positive value means target is right of camera in its2d Space
    /// y = target.y - 0.5f, so a positive value means the target is above this camera in its 2dScreen Space
    /// </summary>
    public Vector3 targetRelativeInfo = Vector3.one;
    /// <summary>
    /// In Camera ViewSpace, minimum x range in which target must be to be considered IN camera space
    /// </summary>
    public Vector2 toleranceRangeX = new Vector2(-0.5f, 0.5f);
    /// <summary>
    /// In Camera ViewSpace, minimum y range in which target must be to be considered IN camera space
    /// </summary>
    public Vector2 toleranceRangeY = new Vector2(-0.5f, 0.5f);
    /// <summary>
    /// Maximum distance to calculate if this camera is viable
    /// </summary>
    public float maxDistance = 200;
    /// <summary>
    /// Extra oculus Rift camera necessary for VR view
    /// </summary>
    private GameObject oculusCameraRig;
    /// <summary>
    /// Extra left camera
    /// </summary>
    private Camera left;
    /// <summary>
    /// Extra right camera
    /// </summary>
    private Camera right;
    /// <summary>
    /// Subscribe to watch and camera toggle events
    /// </summary>
    protected virtual void RegisterEvents()
    {
        // Without a controller instance nothing is registered, and the flag stays false so a later
        // call can retry.
        if (eventsRegistered || FScenarioCameraController.instance == null)
        {
            return;
        }
        FScenarioCameraController.instance.onDirectModeToggle += ToggleDirectMode;
        eventsRegistered = true;
    }
    /// <summary>
    /// Unsubscribe from watch and camera toggle events
    /// </summary>
    protected virtual void DeRegisterEvents()
    {
        if (!eventsRegistered || FScenarioCameraController.instance == null)
        {
            return;
        }
        FScenarioCameraController.instance.onDirectModeToggle -= ToggleDirectMode;
        eventsRegistered = false;
    }
    /// <summary>
    /// Registers itself to a centralized static camera controller
    /// </summary>
    protected virtual void Start()
    {
        Setup();        
        // Setup runs first so the camera is fully configured and switched off before the
        // controller can select it.
        FScenarioCameraController.RegisterCamera(this);
        RegisterEvents();
    }
    protected virtual void OnDestroy()
    {
        FScenarioCameraController.DeRegisterCamera(this);
        DeRegisterEvents();
    }
    /// <summary>
    /// Creates a Camera component with the properties of the instantiated camera, to render to a texture that will be used on the diplay monitor images
    /// </summary>
    protected virtual void Setup()
    {
        lineCastMask = FLayerMask.GetMask(lineCastMask_type);
        if (thisCamera == null)
        {
            thisCamera = base.camera;
        }
        if (renderTextureCamera == null && thisCamera != null)
        {
            // The helper camera copies the main camera's settings at setup. Later changes to the
            // main camera are not mirrored.
            GameObject sCam = new GameObject();
            sCam.transform.parent = base.transform;
            sCam.transform.localPosition = Vector3.zero;
            sCam.transform.localRotation = Quaternion.identity;
            renderTextureCamera = sCam.AddComponent<Camera>();
            renderTextureCamera.clearFlags = thisCamera.clearFlags;
            renderTextureCamera.backgroundColor = thisCamera.backgroundColor;
            renderTextureCamera.cullingMask = thisCamera.cullingMask;
            renderTextureCamera.projectionMatrix = thisCamera.projectionMatrix;
            renderTextureCamera.fieldOfView = thisCamera.fieldOfView;
            renderTextureCamera.farClipPlane = thisCamera.farClipPlane;
            renderTextureCamera.nearClipPlane = thisCamera.nearClipPlane;
            renderTextureCamera.rect = thisCamera.rect;
            // A depth of 0 is fixed here, whatever depth the main camera has.
            renderTextureCamera.depth = 0;
        }
        if (thisTransform == null)
        {
            if (thisCamera != null)
            {
                thisTransform = thisCamera.transform;
            }
            else
            {
                thisTransform = this.transform;
            }
        }
        if (thisAudioListener == null)
        {
            thisAudioListener = gameObject.GetComponent<AudioListener>();
        }
        if (privateRenderTexture)
        {
            CreateTexture();
        }
        if (FScenarioCameraController.instance != null)
        {
            ToggleDirectMode(FScenarioCameraController.instance.directMode);
        }
        // Every camera starts inactive, and the controller enables the selected one.
        Toggle(false);
    }
    /// <summary>
    /// Enables/disables component Camera depending if instantiated camera is used directly for the final render, AudioListener that is enabled when needed to transmit audio
    /// </summary>
    /// <param name="st">True or False</param>
    public virtual void ToggleDirectMode(bool st)
    {
        directMode = st;
        if (thisCamera != null)
        {
            // With a headset present, the rig's eye cameras stand in for thisCamera when this
            // camera is active in direct mode.
            if (FOculusHandler.OculusIsPresent())
            {
                if (isActive && st)
                {
                    EnableOculusCamera();
                }
                else
                {
                    DisableOculusCamera();
                    thisCamera.enabled = isActive;
                }
            }
            else
            {
                thisCamera.enabled = isActive;
            }
        }
        if (thisAudioListener != null)
        {
            // Audio is heard only from the camera that is both active and in direct mode, so one
            // listener plays at a time.
            thisAudioListener.enabled = (st == true && isActive == true);
        }
    }
    /// 
    /// Creates a basic RenderTexture with universal properties
    public virtual void CreateTexture()
    {
        RenderTexture r = new RenderTexture(renderTexture_width, renderTexture_heigth, renderTexture_depth, renderTexture_format);
        SetRenderTexture(r);
    }
    /// <summary>
    /// Assigns new RenderTexture to renderTextureCamera
    /// </summary>
    /// <param name="rt">New render Texture</param>
    public virtual void SetRenderTexture(RenderTexture rt)
    {
        if (renderTexture != null && renderTexture != rt)
        {
            // The previous texture is destroyed even if it came from outside through Toggle, so
            // passing a shared texture hands over its lifetime.
            Destroy(renderTexture);
        }
        renderTexture = rt;
        if (renderTextureCamera != null)
        {
            renderTextureCamera.targetTexture = renderTexture;
        }        
    }
    /// <summary>
    /// Enables/disables renderTextureCamera, and if used directly in final render, also camera and audio listener
    /// </summary>
    /// <param name="st">True or False</param>
    /// <param name="rt">Optional external RenderTexture to use as a source to generate chromatic displays</param>
    public virtual void Toggle(bool st, RenderTexture rt = null)
    {
        // A camera with its own private texture ignores any external one passed in.
        if (!privateRenderTexture && rt != null)
        {
            SetRenderTexture(rt);
        }
        isActive = st;
        if (renderTextureCamera != null)
        {
            renderTextureCamera.enabled = st;
        }
        if (thisCamera != null && directMode)
        {
            if (FOculusHandler.OculusIsPresent())
            {
                if (st)
                {
                    EnableOculusCamera();
                }
                else
                {
                    DisableOculusCamera();
                }
            }
            else
            {
                thisCamera.enabled = st;
            }
        }
        if (directMode == true && thisAudioListener != null)
        {
            thisAudioListener.enabled = st;
        }
        else if (thisAudioListener != null)
        {
            thisAudioListener.enabled = false;
        }
    }
    /// <summary>
    /// Sets tr as actual target, params called from FScenarioCameraController when setting a new target
    /// </summary>
    /// <param name="tr">Target to set</param>
    public virtual void SetTarget(Transform tr)
    {
        actualTarget = tr;
    }
    /// <summary>
    /// Process actual target information
    /// </summary>
    /// <param name="tr">Same as SetTarget</param>
    /// <returns>New target relative values</returns>
    public virtual Vector3 ProcessTargetInfo(Transform tr)
    {
        SetTarget(tr);
        return (ProcessTargetInfo());
    }    
    /// <summary>
    /// Gets actualTarget position relative to camera in its own 2d screen space, processes if target is inside screen space, and if direct vector liner cast is clear
    /// </summary>
    /// <returns>New target relative values</returns>
    public virtual Vector3 ProcessTargetInfo()
    {
        target_isInCameraSpace = false;
        if (actualTarget != null && thisCamera != null)
        {
            // z holds the distance. x and y are viewport offsets from the centre, so -0.5..0.5
            // spans the full screen.
            targetRelativeInfo.z = Mathf.Abs(Vector3.Distance(thisTransform.position, actualTarget.position));
            Vector3 v = thisCamera.WorldToViewportPoint(actualTarget.position);
            targetRelativeInfo.x = v.x - 0.5f;
            targetRelativeInfo.y = v.y - 0.5f;
            // The target must be within maxDistance and inside both tolerance ranges before the
            // line-of-sight test. With the default ranges, the whole viewport qualifies.
            if (v.z > 0f && targetRelativeInfo.z < maxDistance && targetRelativeInfo.x >= toleranceRangeX.x && targetRelativeInfo.x <= toleranceRangeX.y && targetRelativeInfo.y >= toleranceRangeY.x && targetRelativeInfo.y <= toleranceRangeY.y)
            {
                target_isInCameraSpace = true;
                // CHEK IF YOU CAN SEE THE TARGET BY RAYCAST
                if (Physics.Linecast(thisTransform.position, actualTarget.position, lineCastMask))
                {
                    SetTargetIsVisible(false);
                }
                else
                {
                    SetTargetIsVisible(true);
                }
            }
            else
            {
                SetTargetIsVisible(false);
            }
            return targetRelativeInfo;
        }
        SetTargetIsVisible(false);
        // Vector3.one is returned when there is no target or camera, matching the field's default.
        return Vector3.one;
    }
    /// 
    /// State management when target enters and leaves camera space
    protected virtual void SetTargetIsVisible(bool st)
    {
        // The callbacks fire only on a change, so repeated calls with the same state do nothing
        // more.
        if (st == true)
        {
            if (target_isVisible == false)
            {
                OnTargetBecameVisible();
            }
            target_isVisible = st;
        }
        else
        {
            if (target_isVisible == true)
            {
                OnTargetBecameInvisible();
            }
            target_isVisible = st;
        }
    }
    /// 
    /// Callback when target becomes visible
    protected virtual void OnTargetBecameVisible()
    {
        // The enter position is captured from targetRelativeInfo, which ProcessTargetInfo fills
        // before calling this.
        enterVisibleScreenPos = targetRelativeInfo;
    }
    /// 
    /// Callback when target becomes invisible
    protected virtual void OnTargetBecameInvisible()
    {
    }

    /// <summary>
    /// Sets the main camera used in Oculus VR view
    /// </summary>
    /// <param name="ocr">New main camera</param>
    public void SetOculusCamera(GameObject ocr)
    {
        int layer = -(2);
        oculusCameraRig = FOculusHandler.SetOculusCamera(thisCamera, oculusCameraRig, ocr, layer, Vector3.zero, false, false, 0f, true);
        FOculusHandler.DisableOculusCameraPositionTracked(oculusCameraRig);
        FOculusHandler.DisableOculusCameraLimitRotation(oculusCameraRig);
        left = FOculusHandler.GetLeftCamera(oculusCameraRig);
        right = FOculusHandler.GetRightCamera(oculusCameraRig);
        DisableOculusCamera();
    }
    /// 
    /// Toggles oculus cameras on when this camera is directly used in final render
    public void EnableOculusCamera()
    {
        OculusCameraHandler(true);
    }
    /// 
    /// Toggles oculus cameras off when this camera is directly used in final render
    public void DisableOculusCamera()
    {
        OculusCameraHandler(false);
    }
    /// <summary>
    /// Toggles oculus cameras on/off
    /// </summary>
    /// <param name="val"></param>
    private void OculusCameraHandler(bool val)
    {
        // Until SetOculusCamera has built the rig, the eye cameras cannot be toggled.
        if (oculusCameraRig == null || left == null || right == null)
        {
            return;
        }
        left.enabled = val;
        right.enabled = val;
    }

    /// <summary>
    /// Checks when vector target enters/leaves camera, can be None, if target is shown in screen either from the left/right, top or bottom, useful for camera sequencing
    /// </summary>
    public enum TargetScreenEnterMode { None, Left, Right, Top, Bottom }
}
