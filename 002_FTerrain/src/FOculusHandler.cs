using System;
using UnityEngine;
public class FOculusHandler : MonoBehaviour {

/// <summary>
/// Raised after each device check with the result, including when no device is found.
/// </summary>
public static event Action<bool> OculusCheckComplete;

public bool resetTrackerOnSceneLoad = false;

public bool mirrorMode = false;

public bool forceDetection=false;

/// <summary>
///  Use this to make all FGameGUIController moves to a camera set up for Oculus rift.
/// </summary>
public bool oculizeGUI = false;

public GameObject oCameraSetupPrefab;
public GameObject oGUIcameraSetupPrefab;

public OVRManager ovrManager;


/////////////////

protected static bool latestDeviceCheck = false;
/// <summary>
/// Use this to know if there's an oculus device connected.
/// </summary>
/// <returns><c>true</c>, if is present was oculused, <c>false</c> otherwise.</returns>
public static bool OculusIsPresent()
{
// Shared by all handlers, this reflects only the latest check of whichever handler ran
// OnLevelWasLoaded.
return latestDeviceCheck;
}

protected bool hmdPresent = false;
protected bool sensorPresent = false;

private bool registered = false;

protected virtual void Awake()
{
// The registered flag keeps the OVR events from being added twice.
RegisterEvents();
}

protected virtual void Start()
{
SetupInput();
// Only the LoaderScene path runs device detection; the main menu and game scene hooks are empty
// here.
switch(MainController.actualSceneType)
{
case FSceneType.NeutralScene:
break;
case FSceneType.MainMenu:
OnMainMenuLevelWasLoaded();
break;
case FSceneType.GameScene:
OnGameLevelWasLoaded();
break;
case FSceneType.LoaderScene:
OnLevelWasLoaded();
break;
}
}

protected virtual void OnDestroy()
{
StopAllCoroutines();
// Only set when SetupInput ran.
if(inputChannel!=null)
{
inputChannel.RemoveDelegate(inputDelegate);
}
DeregisterEvents();
}

private void RegisterEvents()
{
if (registered)
return;
registered = true;

OVRManager.HMDAcquired += _HMDAcquired;
OVRManager.HMDLost += _HMDLost;
OVRManager.HSWDismissed += _HSWDismissed;
}

private void DeregisterEvents()
{
if (!registered)
return;
registered = false;

OVRManager.HMDAcquired -= _HMDAcquired;
OVRManager.HMDLost -= _HMDLost;
OVRManager.HSWDismissed -= _HSWDismissed;
}

private void _HMDAcquired()
{
}

private void _HMDLost()
{
}

private void _HSWDismissed()
{
}

private FInputChannel inputChannel;
private InputDelegate inputDelegate;
private bool inputSetupped=false;
/// <summary>
///  Setup main input for this handler
/// </summary>
private void SetupInput()
{
if(inputSetupped)return;
inputSetupped = true;
inputChannel = MainController.inputController.GetInput(InputId.OculusRecenter);
if(inputDelegate==null)inputDelegate = new InputDelegate(OnOculusRecenterInput);
inputChannel.RegisterDelegate(inputDelegate);
}

private void OnOculusRecenterInput(float vl)
{
// Recenters only when the input value reaches 0.9, so a partial press does not trigger it.
if(vl<0.9f)return;
RecenterOculusPosition();
}


protected virtual void OnGameLevelWasLoaded()
{
}

protected virtual void OnMainMenuLevelWasLoaded()
{

}

protected virtual void Update()
{

}

private bool cLock=false;
protected virtual void OnLevelWasLoaded()
{
if (resetTrackerOnSceneLoad)
RecenterOculusPosition();

// The result is also stored in sensorPresent, replacing the tracker value set in CheckForDevice.
latestDeviceCheck = CheckForDevice();
sensorPresent = latestDeviceCheck;

if(OculusCheckComplete!=null)OculusCheckComplete(latestDeviceCheck);

// Without a device the OVR manager stays as it is and no GUI camera is set up.
if (!latestDeviceCheck) // deactivate the handler if no devices
{
StopAllCoroutines();
return;
}
else if(ovrManager!=null)
{
ovrManager.enabled = true;
OVRManager.display.mirrorMode = mirrorMode;
}
Debug.Log("STO CAZZZOOZOZOZOZOO !");

if(latestDeviceCheck&&oculizeGUI)
{
// Delayed by a tiny amount so the GUI camera setup runs on a later frame instead of during this
// load callback.
Invoke("GUICameraSetup",0.001f);
}
}

public bool CheckForDevice()
{
// forceDetection reports a device without querying OVR.
if(forceDetection)
return true;
OVRDisplay ovrDisplay = OVRManager.display;
if(ovrDisplay==null)
return false;
hmdPresent = OVRManager.display.isPresent;
sensorPresent = OVRManager.tracker.isPresent;
// Only the headset decides the result; tracker presence is recorded but not required.
if(!hmdPresent)
return false;
return true;
}

protected virtual void GUICameraSetup()
{
FGameGUIController[] controllers= GameObject.FindObjectsOfType<FGameGUIController>();

if(controllers!=null)
{
//*oculizeGUI is what decides if change camera from MainController script controlled cameras to OvrCamera
for(int i=0;i<controllers.Length;i++)
controllers[i].SetOculusCamera(oGUIcameraSetupPrefab);
}
}

/// <summary>
///  Apply a scale factor to camera, use this when you loaded Track imported for Cogs physics to keep spatial proportion (alpha 0)
/// </summary>
public static void ApplyScaleToGameCamera(GameObject cameraObj, float scale = 0)
{
if(cameraObj!=null)
{
// A zero scale means the global scale factor is used.
if(scale==0)
scale = 1*GameController.generalScaleFactor;

cameraObj.transform.localScale = new Vector3(scale,scale,scale);
}
}

/// <summary>
/// Disables the flare layer. UNOQUILIZER
/// </summary>
/// <param name="cam">Camera.</param>
public static void DisableFlareLayer(Camera cam)
{
if(cam == null)
return;

// getting as behaviour or flarelayer itself causes multiple error (pre-prossessing and plugins issues)
Behaviour oFlareLayer = (Behaviour) cam.GetComponent("FlareLayer");
if( oFlareLayer != null  )
oFlareLayer.enabled = false;
}

/// <summary>
///  Set the camera and children oculus structure. May be useful for first person applications or as an external camera.
///  Use it to create a new game camera using an oculus template.
/// </summary>
/// <param name="originalCamera">Original camera.</param>
/// <param name="oculusCamera">Oculus camera.</param>
/// <param name="oculusCameraPrefab">Oculus camera.</param>
/// <param name="depthOffset">Depth offset.</param>
/// <param name="oculusCameraRelativePosition">Oculus camera relative position.</param>
/// <param name="disableFlareLayers">If set to <c>true</c> disable flare layers.</param>
/// <param name="setOrthographic">If set to <c>true</c> set as orthographic the camera.</param>
/// <param name="setOrthographicSize">Set apply setOrthographicSize using this value, if equal zero won't be used.</param>
/// <param name="setClipPlane">if set to <c>true</c> set apply semes clip plane as original camera.</param>
public static GameObject SetOculusCamera(Camera originalCamera
, GameObject oculusCamera
,GameObject oculusCameraPrefab
, int depthOffset
, Vector3 oculusCameraRelativePosition
, bool disableFlareLayers = true
, bool setOrthographic = false, float setOrthographicSize=0
, bool setClipPlane = false
)
{
if (originalCamera != null) // in some cases we are setting just this scene camera
{
// An existing camera is returned unchanged; only the original camera is disabled again.
if(oculusCamera==null)//could be reset using again this method with the same data
{
// create a new camera
oculusCamera = (GameObject)GameObject.Instantiate(oculusCameraPrefab);
oculusCamera.transform.parent = originalCamera.gameObject.transform;
oculusCamera.transform.rotation = originalCamera.transform.rotation;
oculusCamera.transform.localPosition = oculusCameraRelativePosition;

// fetching both cameras
Camera cameraLeft = GetLeftCamera(oculusCamera);
Camera cameraRight = GetRightCamera(oculusCamera);

if(cameraLeft!=null&&cameraRight!=null)
{
cameraLeft.depth = depthOffset;
// The right eye gets one depth above the left, so depthOffset and depthOffset+1 are both used.
cameraRight.depth = depthOffset+1;
cameraLeft.cullingMask = originalCamera.cullingMask;
cameraRight.cullingMask = originalCamera.cullingMask;
cameraLeft.clearFlags = originalCamera.clearFlags;
cameraRight.clearFlags = originalCamera.clearFlags;
cameraLeft.enabled = originalCamera.enabled;
cameraRight.enabled = originalCamera.enabled;

if(setClipPlane)
{
cameraLeft.nearClipPlane = originalCamera.nearClipPlane;
cameraLeft.farClipPlane = originalCamera.farClipPlane;
cameraRight.nearClipPlane = originalCamera.nearClipPlane;
cameraRight.farClipPlane = originalCamera.farClipPlane;
}
if(disableFlareLayers)
{
DisableFlareLayer(cameraLeft);
DisableFlareLayer(cameraRight);
}
if(setOrthographic)
{
cameraLeft.isOrthoGraphic = true;
cameraRight.isOrthoGraphic = true;
// A zero size keeps the prefab's orthographic size.
if(setOrthographicSize!=0)
{
cameraLeft.orthographicSize =  setOrthographicSize;
cameraRight.orthographicSize =  setOrthographicSize;
}
}
oculusCamera.SetActive(true);
}
}
// disable original camera
originalCamera.enabled = false;
}
return oculusCamera;
}

public static void EnableOculusCameraPositionTracked(GameObject oculusCamera)
{
if(oculusCamera==null)
return;
FCameraOVR ovrCameraHead = oculusCamera.GetComponent<FCameraOVR>();
	if(ovrCameraHead)
		ovrCameraHead.SetPositionTracked(true);
}

public static void DisableOculusCameraPositionTracked(GameObject oculusCamera)
{
if(oculusCamera==null)
return;
	FCameraOVR ovrCameraHead = oculusCamera.GetComponent<FCameraOVR>();
	if(ovrCameraHead)
		ovrCameraHead.SetPositionTracked(false);
}

public static void EnableOculusCameraRotation(GameObject oculusCamera)
{
if(oculusCamera==null)
return;
FCameraOVR ovrCamera = oculusCamera.GetComponent<FCameraOVR>();
	if(ovrCamera)
		ovrCamera.SetRotationTracked(true);
}

public static void DisableOculusCameraRotation(GameObject oculusCamera)
{
if(oculusCamera==null)
return;
	DisableOculusCameraRotation(oculusCamera.GetComponent<FCameraOVR>());
}
public static void DisableOculusCameraRotation(FCameraOVR oculusCameraOVR)
{
if(oculusCameraOVR!=null)
oculusCameraOVR.SetRotationTracked(false);
}

public static void EnableOculusCameraLimitRotation(GameObject oculusCamera)
{
if(oculusCamera==null)
return;
FCameraOVR ovrCamera = oculusCamera.GetComponent<FCameraOVR>();
if(ovrCamera)
ovrCamera.useRotLimits = true;
}

public static void DisableOculusCameraLimitRotation(GameObject oculusCamera)
{
if(oculusCamera==null)
return;
FCameraOVR ovrCamera = oculusCamera.GetComponent<FCameraOVR>();
if(ovrCamera)
ovrCamera.useRotLimits = false;
}

/// <summary>
///  Recenter the oculus rift tracker position.
/// </summary>
public static void RecenterOculusPosition()
{
// No check is made, so OVRManager.display must exist.
OVRManager.display.RecenterPose();
}





/// <summary>
///  Add a 90 over the x axis rotation, sometimes the oculus's tracker has an offet
///  and the play crash a bit with initial rotation.
/// </summary>
/// <param name="oculusCamera">Oculus camera.</param>
public static void UseOffsetRotation(GameObject oculusCamera)
{
if(oculusCamera==null)
return;
FCameraOVR ovrCamera = oculusCamera.GetComponent<FCameraOVR>();
if(ovrCamera)
{
ovrCamera.applyOffsetRotation = true;

// Rotates the camera transform by 90 degrees about x every call, so repeated calls add up.
ovrCamera.transform.Rotate(new Vector3(90,0,0));
}
}

// ONLY FOR OVR
public static Camera GetLeftCamera(GameObject oculusCamera)
{
if(oculusCamera==null)
return null;

// Tries the older eye names first, then the eye anchor names.
Camera leftCamera = GetCameraByName(oculusCamera,"CameraLeft");
// WindowsVrRig
if(leftCamera==null)
leftCamera = GetCameraByName(oculusCamera,"LeftEyeAnchor");

return leftCamera;
}
// ONLY FOR OVR
public static Camera GetRightCamera(GameObject oculusCamera)
{
if(oculusCamera==null)
return null;
Camera rightCamera = GetCameraByName(oculusCamera,"CameraRight");
if(rightCamera==null)
rightCamera = GetCameraByName(oculusCamera,"RightEyeAnchor");
return rightCamera;
}
private static Camera GetCameraByName(GameObject oculusCamera, string cameraName)
{
if(oculusCamera ==null || string.IsNullOrEmpty(cameraName))
return null;
Camera theCamera = null;
	// Only direct children are searched by name.
	Transform camTransform = oculusCamera.transform.FindChild(cameraName);
	if(camTransform!=null)
		theCamera = camTransform.GetComponent<Camera>();
	return theCamera;
}
}
