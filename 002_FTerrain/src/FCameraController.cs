/*
 * Owns the set of gameplay cameras and decides which one is active, which target it follows and
 * whether aim mode is on. Awake picks the active camera, hooks GameController and MainController
 * events, registers itself as GameController.cameraController, binds the aim input and applies
 * culling and fog settings. Switching goes through SetCamera. It deactivates the current camera,
 * activates the chosen one with the normal or aim-mode target info, saves the choice under
 * cameraPrefKey and sets a short lock, which OnCameraChangeEvent clears when it reports the
 * change. SetAllowedCameras marks cameras disabled by name, and both SwitchCamera and the
 * start-camera choice skip disabled entries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class FLayerCullingInfo
{
    public string layerName;
    public LayerMask layers;
    public float maxViewDistance;
}

public class FCameraController : MonoBehaviour
{
    public FCameraTarget actualTarget;
    public FCameraTargetInfo actualTgtInfo;
    public FCameraType actualCameraType;
    public FGameCamera actualCamera;
    public FGameCamera[] availableCameras;
    public int actualCameraId;
    public int defaultCameraId;

    public const string cameraPrefKey = "PrefCamera";



    public FLayerCullingInfo[] layerCullingInfos;
    /// <summary>
    /// Defaults only; SetupLayerCullingInfo overwrites both from MainController on Awake and on
    /// each quality update.
    /// </summary>
    public float baseMaxDistance = 3000f;
    public float backgroundMaxDistance = 15000f;


    /// <summary>
    /// Gameplay camera parked while the cinematic camera is active, restored when cinematic mode
    /// ends.
    /// </summary>
    FGameCamera lastGameCamera;

    public bool cinematicMode;
    public FGameCameraCinematic cinematicCamera;
    public InputId aimModeInputId = InputId.AimMode;
    public FInputChannel aimModeInput;
    public bool aimModeStatus = false;

    /// <summary>
    /// Aim-mode settings for the current camera type, refreshed by SetCamera and ToggleAimMode;
    /// null means the camera has no aim view.
    /// </summary>
    public FCameraTargetInfo actualAimModeTgtInfo;
	/// <summary>
	/// Set only by AimModeUpdate; a null or disabled target keeps aim mode off in ToggleAimMode.
	/// </summary>
	private FCameraTarget aimModeTarget;

    bool eventsRegistered = false;
    void RegisterEvents()
    {
        GameController.onPlayerDead += PlayerDead;
        GameController.onLocalPlayerSpawned += LocalPlayerSpawned;
        GameController.onAimModeInfoChange += AimModeUpdate;
        MainController.onQualityUpdate += QualityUpdate;
    }



    void DeRegisterEvents()
    {

        GameController.onPlayerDead -= PlayerDead;
        GameController.onLocalPlayerSpawned -= LocalPlayerSpawned;
        GameController.onAimModeInfoChange -= AimModeUpdate;
        MainController.onQualityUpdate -= QualityUpdate;
    }

    public void Awake()
    {
        // GatherActualCamera runs first so actualCamera points at the scene's active camera before
        // any event arrives. Post effects start off, and SetDefaultPostEffects in Start turns the
        // configured ones back on.
        GatherActualCamera();
        RegisterEvents();


        GameController.cameraController = this;
        SetupInput();
        ToggleAllPostEffects(false);

        QualityUpdate();

    }

    public void QualityUpdate()
    {
        SetupLayerCullingInfo();
    }

    /// <summary>
    /// Last non-empty allow list passed to SetAllowedCameras; a null or empty list leaves it
    /// unchanged.
    /// </summary>
    public string[] currentAllowedCameras;

    /// <summary>
    /// The loop has no break, so when several entries are active the last one in the array becomes
    /// actualCamera; if none are, actualCamera keeps its inspector value.
    /// </summary>
    void GatherActualCamera ()
    {
        if (availableCameras == null)
            return;
		
        for (int k = 0; k < availableCameras.Length; k++)
        {
            if (availableCameras[k] == null || !availableCameras[k].gameObject.activeInHierarchy)
                continue;
            
            actualCamera = availableCameras [k];
        }
    }

    void DisableAllCameras()
    {
        if (availableCameras == null)
            return;
		
        for (int i = 0; i < availableCameras.Length; i++)
        {
            if (availableCameras[i] != null)
                availableCameras [i].DisableCamera();
        }
    }


    /// <summary>
    /// A startCameraId of -1 means use the saved preference. A null or empty list re-enables every
    /// camera; otherwise a camera stays enabled only if its GameObject name equals an entry, and
    /// the camera button shows only when the list has more than one entry. Example: cameras [Chase,
    /// Cockpit, Top], list {Cockpit}, saved id 2: Top is disabled, so the scan picks index 1, and
    /// SetCamera runs because 1 differs from actualCameraId.
    /// </summary>
    public void SetAllowedCameras (string[] allCams, int startCameraId = -1)
    {
        if (startCameraId == -1)
            startCameraId = FPlayerPrefs.GetInt(cameraPrefKey, true);

        if (allCams == null || allCams.Length == 0)
        {
            //all available
            for(int i = 0; i < availableCameras.Length;i++)
            {
                if(availableCameras[i] != null)
                    availableCameras[i].disabled = false;
            }

            if(GameController.sceneGUIController != null)
                GameController.sceneGUIController.ToggleCameraButton(true);
        }
        else
        {

            currentAllowedCameras = allCams;

            for (int j = 0; j < availableCameras.Length; j++)
            {
                availableCameras[j].disabled = true;
                for (int i = 0; i < allCams.Length; i++)
                {
                    if (availableCameras[j].name == allCams[i])
                    {
                        availableCameras[j].disabled = false;
                        break;
                    }
                }
            }

            if(GameController.sceneGUIController != null)
            {
                if(allCams.Length > 1)
                    GameController.sceneGUIController.ToggleCameraButton(true);
                else
                    GameController.sceneGUIController.ToggleCameraButton(false);
            }
        }

        bool valid = false;

        if(startCameraId < availableCameras.Length && startCameraId >= 0)
        {
            if(!availableCameras[startCameraId].disabled)
                valid = true;
        }

        if(!valid)
        {
            for (int j = 0; j < availableCameras.Length; j++)
            {            
                if(!availableCameras[j].disabled)
                {
                    startCameraId = j;
                    break;
                }
            }
        }
        
        // No switch when the chosen id is already current, so the active camera is not
        // re-activated.
        if(actualCameraId != startCameraId)
        {
            SetCamera(startCameraId);
        }
    }





    public void SetupInput ()
    {
		// Without an input controller, a fresh FInputChannel with no handler is stored, so the aim
		// key does nothing.
		if( MainController.inputController == null )
		{
			Debug.LogError("MainController.inputController == null");
			aimModeInput = new FInputChannel();
			return;
		}
		
        aimModeInput = MainController.inputController.GetInput(aimModeInputId);
        if (aimModeInput != null)
            aimModeInput.onInput += AimModeInput; 

    }

    /// <summary>
    /// The input value is ignored; every input event flips aim mode.
    /// </summary>
    public void AimModeInput (float vl)
    {
        ToggleAimMode(!aimModeStatus);
    }




    /// <summary>
    /// Called through GameController.onAimModeInfoChange. If the target is lost while aiming, the
    /// aim input is reset and aim mode ends. A new valid target while aiming re-runs
    /// ToggleAimMode(true) so the camera picks up that target's settings. When not aiming, only the
    /// target is stored.
    /// </summary>
    public void AimModeUpdate(FCameraTarget tgt)
    {
        aimModeTarget = tgt;

        if (aimModeTarget == null || aimModeTarget.disabled)
        {
            if (aimModeStatus)
            {
                GameController.ResetAimModeInput();
                ToggleAimMode(false);
            }
        }
        else
        {           
            if (aimModeStatus)
                ToggleAimMode(true);
        }


    }

    /// <summary>
    /// The requested state is overridden to false when there is no usable aim target. With a
    /// camera, aim mode also drops to false when the target has no settings for this camera type,
    /// and the camera then falls back to the normal target's settings. Without a camera, only
    /// actualTgtInfo is cached for actualCameraType. The resulting status is always broadcast, even
    /// when unchanged.
    /// </summary>
    public void ToggleAimMode(bool st)
    {
        if (aimModeTarget == null || aimModeTarget.disabled)
            aimModeStatus = false;
        else
            aimModeStatus = st;

        if (actualCamera != null)
        {
            if (aimModeStatus)
            {
                actualAimModeTgtInfo = aimModeTarget.GetSetting(actualCamera.type);
                if (actualAimModeTgtInfo == null)
                {
                    aimModeStatus = false;
                    Debug.LogWarning("no aim mode camera info for actual camera");
                }

                if (aimModeStatus)
                    actualCamera.SetTarget(actualAimModeTgtInfo);
                else
                {
                    actualTgtInfo = actualTarget.GetSetting(actualCamera.type);
                    actualCamera.SetTarget(actualTgtInfo);
                }
            }
            else
            {
                actualTgtInfo = actualTarget.GetSetting(actualCamera.type);
                actualCamera.SetTarget(actualTgtInfo);
            }
        }
        else
        {
            if (actualTarget != null)
                actualTgtInfo = actualTarget.GetSetting(actualCameraType);
        }


        GameController.OnAimModeStatusChange(aimModeStatus);
    }

    /// <summary>
    /// Runs as a coroutine: post effects are set at once, then it polls each frame until
    /// GameController.startStatus reaches 4 before enabling the camera colliders.
    /// </summary>
    public IEnumerator Start()
    {
        if (GameController.cameraController == null)
            Debug.Log("GameController.cameraController is null !!! " + gameObject.name);
        else
            Debug.Log("GameController.cameraController = " + GameController.cameraController.gameObject.name);

        SetDefaultPostEffects();
        while (GameController.startStatus < 4)
            yield return null;
        
        
        Debug.Log("FCameraController  Start () activating cameraCollider");
        for (int i = 0; i < availableCameras.Length; i++)
        {

            if (availableCameras[i] != null)
               availableCameras[i].EnableCollider();
        }

        Debug.Log("FCameraController  Start () activating cameraCollider STEP 2");
    }

    /// <summary>
    /// Copies the current quality values from MainController into this controller and every camera,
    /// passing -1 as the background distance when background view distance is not handled. Fog
    /// starts at 70% of the base distance and ends at the background or base distance. Example:
    /// base 3000 and background 15000 with background handling on gives fog from 2100 to 15000.
    /// </summary>
    public void SetupLayerCullingInfo()
    {
        layerCullingInfos = MainController.layerCullInfos;
        baseMaxDistance = MainController.mainCameraViewDistance;
        backgroundMaxDistance = MainController.backgroundCameraViewDistance;

        if (Debug.isDebugBuild)
            Debug.LogWarning("FCameraController SetupLayerCullingInfo layerCullingInfos.Length " + layerCullingInfos.Length + " baseMaxDistance " + baseMaxDistance);


        for (int i = 0; i < availableCameras.Length; i++)
        {           
            if (MainController.handleBackgroundCameraViewDistance)
                availableCameras[i].SetCullingInfos(baseMaxDistance, layerCullingInfos, backgroundMaxDistance);
            else
                availableCameras[i].SetCullingInfos(baseMaxDistance, layerCullingInfos, -1f);
        }

        RenderSettings.fog = MainController.useFog;
        if(RenderSettings.fog)
        {
            if (MainController.handleBackgroundCameraViewDistance)
                RenderSettings.fogEndDistance = backgroundMaxDistance;
            else
                RenderSettings.fogEndDistance = baseMaxDistance;

                
            RenderSettings.fogStartDistance = baseMaxDistance * 0.7f;
        }
    }

    public void OnDestroy()
    {
        // The global slot is cleared only when it still points here, so a newer controller is not
        // unregistered; the other GameController camera references are cleared either way.
        if(GameController.cameraController == this)
        {
            GameController.cameraController = null;
        }
        
        GameController.actualGameCamera = null;
        GameController.actualCameraTransform = null;
        GameController.actualFCamera = null;
        GameController.actualTarget = null;

        DeRegisterEvents();

        if (aimModeInput != null)
            aimModeInput.onInput -= AimModeInput;

        // Drops a pending change event queued by SetCamera or CinematicCamera.
        CancelInvoke("OnCameraChangeEvent");
    }



    /// <summary>
    /// Clears position and rotation locks on every camera. When the active camera's target has a
    /// transform, its position and forward are passed to FGridStreamer.
    /// </summary>
    public void LocalPlayerSpawned ()
    {
        ResetCameraLocks();

		if(actualCamera && actualCamera.actualTarget != null && actualCamera.actualTarget.targetTransform )	
        	FGridStreamer.SetPlayerPosition(actualCamera.actualTarget.targetTransform.position, actualCamera.actualTarget.targetTransform.forward);
    }

    /// <summary>
    /// Only the local player's death stops grid LOD updates and notifies the active camera.
    /// </summary>
    public void PlayerDead(FPlayer player)
    {
        if (player != null && player.isLocal)
        {
            FGridStreamer.StopLODing();
            actualCamera.PlayerDead();
        }
    }

    public void ResetCameraLocks()
    {
        for (int i = 0; i < availableCameras.Length; i++)
        {
            availableCameras[i].positionLock = false;
            availableCameras[i].rotationLock = false;
        }
    }

    public void SetTarget(Transform tgt)
    {
        FCameraTarget ftgt = new FCameraTarget(tgt);

        SetTarget(ftgt);
    }

    /// <summary>
    /// Aim mode is turned off before the target changes, so old aim settings are not applied to the
    /// new target. ForceSetCamera then re-activates the current camera with the new target even if
    /// a change lock is pending. A null target is logged but still stored.
    /// </summary>
    public void SetTarget (FCameraTarget tgt)
    {
        if(tgt == null)
        {
            Debug.Log(gameObject.name + "Set Target ERROR !!! TGT Is null !!!");
        }

        if(aimModeStatus)
        {
            Debug.LogWarning("FCameraController <<<<<<<<<<<< this would have caused AimMOdeBug !!!");
            ToggleAimMode(false);
        }

        actualTarget = tgt;
        ForceSetCamera(actualCameraId);
    }

    /// <summary>
    /// Passes the info straight to whichever camera is active, without changing actualTarget.
    /// </summary>
    public void SetCinematicTarget (FCameraTargetInfo tgt)
    {
        actualCamera.SetTarget(tgt);
    }

    /// <summary>
    /// Steps forward through the array and wraps to 0; k counts the wraps, and the search stops
    /// after three. Example: four cameras, current 2, camera 3 disabled: 3 is skipped, the index
    /// wraps to 0 with k = 1, and camera 0 is chosen if enabled.
    /// </summary>
    public void SwitchCamera ()
    {
        if (cinematicMode) //do not disable cinematic camera
            return;
        
        int k = 0;
        bool found = false;
        int nextCam = actualCameraId;

        while(!found && k < 3) // 3 passes
        {
            nextCam += 1;

            if(nextCam >= availableCameras.Length)
            {
                nextCam = 0;
                k += 1;
            }

            if(!availableCameras[nextCam].disabled)
            {
                found = true;
            }
        }

        if (!found)
        {
            Debug.LogError("CameraController NO Camera Found");
            return;
             // with 3 passes we should always get non disabled camera - otherwise no cameras can be used - bug !!!
        }

        actualCameraId = nextCam;
        SetCamera (actualCameraId);
    }


    public void SetDefaultCamera()
    {
        SetCamera(actualCameraId);
    }

    /// <summary>
    /// Cancels the pending OnCameraChangeEvent and clears the lock so SetCamera cannot refuse; the
    /// cancelled event is never reported.
    /// </summary>
    public void ForceSetCamera (int wId)
    {
        if (camChangeLock)
        {
            CancelInvoke("OnCameraChangeEvent");
            camChangeLock = false;
        }

        SetCamera(wId);
    }




    /// <summary>
    /// Refused while camChangeLock is set, which lasts from one change until OnCameraChangeEvent
    /// runs 0.01 s later. Aim settings come from GameController.aimModeCameraInfos. When aim mode
    /// is on but this camera type has none, aim mode is switched off and the normal target info is
    /// used.
    /// </summary>
    public void SetCamera (int wId)
    {
        if(camChangeLock)
        {
            Debug.Log ("SetCamera Fail, camChangeLock is active, need to wait 0.1 secs betweem camera changes ");
            return;
        }

        if(actualCamera != null)
            actualCamera.DisableCamera ();
        
        if (availableCameras.Length > wId && availableCameras [wId] != null)
        {
            actualCamera = availableCameras [wId];
            actualTgtInfo = actualTarget.GetSetting (actualCamera.type);

            if(GameController.aimModeCameraInfos != null)
                actualAimModeTgtInfo = GameController.aimModeCameraInfos.GetSetting(actualCamera.type);

            if(aimModeStatus)
            {
                if(actualAimModeTgtInfo == null)
                {
                    GameController.ResetAimModeInput();
                    ToggleAimMode(false);
                    actualCamera.ActivateWithTarget(actualTgtInfo);
                }
                else
                    actualCamera.ActivateWithTarget(actualAimModeTgtInfo);
            }
            else
                actualCamera.ActivateWithTarget(actualTgtInfo);

            lookingBack = false;

            lastCameraId = wId;
            actualCameraId = wId;

            // The saved id lets SetAllowedCameras restore it as the start camera.
            FPlayerPrefs.SetInt(cameraPrefKey, actualCameraId, true, LorsaVex.GameDatumMergeCondition.Always);
            Invoke("OnCameraChangeEvent", 0.01f);
            camChangeLock = true;
        }
        else
        {
            Debug.Log ("ERROR FCameraController  ... SetCamera failed...");
        }
    }
    /// <summary>
    /// Reports lastCameraId, which only SetCamera updates, so after a cinematic switch the event
    /// still carries the last gameplay camera id. Clearing the lock here ends the wait started by
    /// SetCamera.
    /// </summary>
    public void OnCameraChangeEvent()
    {
        GameController.OnCameraChange(lastCameraId);
        camChangeLock = false;
    }
    int lastCameraId;

    bool camChangeLock = false;

    public bool lookingBack;
    /// <summary>
    /// Flips the look-back state on the active camera; SetCamera resets it to false on each change.
    /// </summary>
    public void LookBack()
    {
        lookingBack = !lookingBack;
        actualCamera.LookBack(lookingBack);
    }

    /// <summary>
    /// Only configures the cinematic camera; CinematicCamera(true) makes it active.
    /// </summary>
    public void CinematicCameraSetup(Vector3 pos, FCameraTargetInfo lookTarget, bool lookAt)
    {
        cinematicCamera.SetTarget(lookTarget);
        cinematicCamera.transform.position = pos;
        cinematicCamera.lookAt = lookAt;
    }

    /// <summary>
    /// Entering stores the current camera in lastGameCamera and makes the cinematic camera
    /// actualCamera; leaving re-enables the stored camera. Neither path sets camChangeLock.
    /// </summary>
    public void CinematicCamera(bool st)
    {
        if (st)
        {
            cinematicMode = true;
            lastGameCamera = actualCamera;
            lastGameCamera.DisableCamera();
            actualCamera = cinematicCamera;
            cinematicCamera.EnableCamera(true);
            Invoke("OnCameraChangeEvent", 0.1f);
        }
        else 
        {
            cinematicMode = false;
            actualCamera = lastGameCamera;
            actualCamera.EnableCamera(true);
            cinematicCamera.DisableCamera();
            Invoke("OnCameraChangeEvent", 0.1f);
        }
    }

    public void GamePlayCamera (bool st)
    {

    }

    /// <summary>
    /// With no configured effect names, all effects are turned off; otherwise each named effect is
    /// enabled on every camera and the others are left as they were.
    /// </summary>
    public virtual void SetDefaultPostEffects()
    {
        if (MainController.postEffects == null || MainController.postEffects.Length == 0)
        {
            ToggleAllPostEffects(false);
            return;
        }

        for (int i = 0; i < MainController.postEffects.Length; i++)
        {
            if (MainController.postEffects[i] != null)
                HandlePostEffect(MainController.postEffects[i], true);
        }
    }

    /// <summary>
    /// Forwards the name and wanted state to every non-null camera.
    /// </summary>
    public virtual void HandlePostEffect(string nm, bool wantedStatus)
    {
        if (availableCameras == null) return;

        for (int i = 0; i < availableCameras.Length; i++)
        {
            if (availableCameras[i] != null)
                availableCameras [i].HandlePostEffect (nm, wantedStatus);
        }
    }

    public virtual void ToggleAllPostEffects(bool wantedStatus)
    {
        if (availableCameras == null) return;

        for (int i = 0; i < availableCameras.Length; i++)
        {
            if (availableCameras[i] != null)
                availableCameras[i].ToggleAllPostEffects(wantedStatus);
        }
    }
}
