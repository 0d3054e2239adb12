/*
 * Drives a vehicle's engine audio through up to five engine AudioSources, assigning their clips on
 * start and switching each source's doppler level and spread when the camera changes or when the
 * vehicle belongs to a remote or AI player. Awake subscribes to the vehicle's onSetPlayer event
 * and the global camera-change event. SetLayer then registers the sources with
 * FMainAudioController under a layer chosen from the player. OnDestroy deregisters them under that
 * same stored layer and then unsubscribes. The per-frame engine hooks are virtual and empty here,
 * and enginePwUpMul is smoothed by GetEnginePowerMultiplier.
 */
using UnityEngine;

public class EngineSoundController : MonoBehaviour
{
    public AudioSource idleSource;
    public AudioSource medSource;
    public AudioSource highSource;
    public AudioSource stopSource;
    public AudioSource surgingSource;

    public AudioClip idleClip;
    public AudioClip medClip;
    public AudioClip highClip;
    public AudioClip stopClip;
    public AudioClip surginClip1;
    public AudioClip surginClip2;

    public float internalVol = 1f;
    public float generalThrottleMod = 1f;
    public bool engineon=false;

    [HideInInspector]public cameraModeParams customParams;

    /// <summary>
    /// Guards RegisterEvents and DeRegisterEvents so each subscription is added or removed at most
    /// once, however often they are called.
    /// </summary>
    private bool eventsRegistered = false;
    public VehicleController vehicleController;

    /// <summary>
    /// Layer the sources were last registered under; OnDestroy deregisters from this same value, so
    /// it has to match what SetLayer used.
    /// </summary>
    public FAudioLayer wantedLayer = FAudioLayer.Engines;

    /// <summary>
    /// Smoothed power multiplier, reset to 1 by EngineOn and stepped by GetEnginePowerMultiplier.
    /// </summary>
    [HideInInspector]public float enginePwUpMul = 1f;
    public float maxEnginePitchMul = 1.2f;
    public float realModedoppler;
    public float realModespread;
    public float fpvModedoppler;
    public float fpvSpread = 180f;

    public float thirdModedoppler;
    public float thirdModeSpread;

    public virtual void Awake()
    {	
        // RegisterEvents runs before the parent lookup below, so onSetPlayer is only subscribed
        // when vehicleController was already assigned in the inspector; the camera-change
        // subscription is made either way.
        RegisterEvents();

        if (vehicleController == null) {
            vehicleController = gameObject.GetComponentInParent<VehicleController>();
        	
        }

        if (vehicleController==null)
		{
			Debug.LogError("VehicleController COULD NOT BE FOUND !!!");
		}
    }

    public virtual void Start()
    {
		// Each source is optional; missing ones are skipped here and in the three mode setters.
		if(idleSource!=null) {idleSource.clip = idleClip;}
		if(medSource!=null) {medSource.clip = medClip;}
		if(highSource!=null) {highSource.clip = highClip;}
		if(stopSource!=null) {stopSource.clip = stopClip;}

        if (vehicleController != null && vehicleController.player != null)
		{
			
			// Remote or AI vehicles start in external mode with the global doppler level; a local
			// human's sources keep their settings until a camera change arrives.
			if (!vehicleController.player.isLocal || vehicleController.player.isAi)
			{
                SetExternalMode();
			}
		}

        // With the global flag set, any low-pass filter on the four main sources is switched off;
        // the surging source is not touched.
        if (MainController.disableAudioFilters)
        {
            AudioLowPassFilter comp;

            if (idleSource != null)
            {
                comp = idleSource.gameObject.GetComponent<AudioLowPassFilter>();
                if (comp != null){comp.enabled = false;}
            }

            if (medSource != null)
            {
                comp = medSource.gameObject.GetComponent<AudioLowPassFilter>();
                if (comp != null) { comp.enabled = false; }
            }

            if (highSource != null)
            {
                comp = highSource.gameObject.GetComponent<AudioLowPassFilter>();
                if (comp != null) { comp.enabled = false; }
            }

            if (stopSource != null)
            {
                comp = stopSource.gameObject.GetComponent<AudioLowPassFilter>();
                if (comp != null) { comp.enabled = false; }
            }
        }
    }

    /// <summary>
    /// Returns false without subscribing when already registered, true after subscribing.
    /// </summary>
    public virtual bool RegisterEvents()
    {
        if (eventsRegistered)
        {
            return false;
        }

        if (vehicleController != null)
        {
            vehicleController.onSetPlayer += SetLayer;
        }

        GameController.onCameraChange += CameraChange;
        eventsRegistered = true;

        return true;
    }

    /// <summary>
    /// Returns false when nothing is registered, true after removing both handlers.
    /// </summary>
    public virtual bool DeRegisterEvents()
    {
        if (!eventsRegistered)
        {
            return false;
        }

        if (vehicleController != null)
        {
            vehicleController.onSetPlayer -= SetLayer;
        }
    
        GameController.onCameraChange -= CameraChange;
        eventsRegistered = false;

        return true;
    }

    /// <summary>
    /// Engine hooks; all of them are empty in this class, so calls do nothing unless a subclass
    /// overrides them.
    /// </summary>
    public virtual void FixedEngineUpdate(float throttle)
    {
    }

    public virtual void FixedEngineUpdate(float input, float delta)
    {
    }

    public virtual void EngineUpdate()
    {
    }

    /// <summary>
    /// Restarts power smoothing from 1 so a restart does not carry over the last multiplier.
    /// </summary>
    public virtual void EngineOn()
    {
        enginePwUpMul = 1f;
        engineon = true;
    }

    public virtual void EngineOff()
    {
    }

	public void SetExternalMode()
    {
        // The shared doppler value overwrites the inspector field on every call, while spread
        // still comes from realModespread.
        realModedoppler = FMainAudioController.generalDoppler;

        if (idleSource!= null){
            idleSource.dopplerLevel = realModedoppler;
            idleSource.spread = realModespread;
        }
        if (medSource!= null){
            medSource.dopplerLevel = realModedoppler;
            medSource.spread = realModespread;
        }
        if (highSource != null){
            Debug.Log("Engine Sound Controller!!! Setting highsource dopplerEffect!! to" + realModedoppler);
            highSource.dopplerLevel = realModedoppler;
            highSource.spread = realModespread;
        }
        if (stopSource != null){
            stopSource.dopplerLevel = realModedoppler;
            stopSource.spread = realModespread;
        }
    }

    public void SetFPVMode()
    {
        if (idleSource!= null){
            idleSource.dopplerLevel = fpvModedoppler;
            idleSource.spread = fpvSpread;
        }
        if (medSource!= null){
            medSource.dopplerLevel = fpvModedoppler;
            medSource.spread = fpvSpread;
        }
        if (highSource != null){
            highSource.dopplerLevel = fpvModedoppler;
            highSource.spread = fpvSpread;
        }
        if (stopSource != null){
            stopSource.dopplerLevel = fpvModedoppler;
            stopSource.spread = fpvSpread;
        }
    }

    public void Set3rdPersonMode()
    {
        if (idleSource!= null){
            idleSource.dopplerLevel = thirdModedoppler;
            idleSource.spread = thirdModeSpread;
        }
        if (medSource!= null){
            medSource.dopplerLevel = thirdModedoppler;
            medSource.spread = thirdModeSpread;
        }
        if (highSource != null){
            highSource.dopplerLevel = thirdModedoppler;
            highSource.spread = thirdModeSpread;
        }
        if (stopSource != null){
            stopSource.dopplerLevel = thirdModedoppler;
            stopSource.spread = thirdModeSpread;
        }
    }

    public virtual void SetLayer(FPlayer pl)
    {
		// A local player's sources go to the Engines layer, all others to AiEngines; idle, medium
		// and stop are registered directly, high and surging only when present.
		if (pl.isLocal)
		{
			wantedLayer = FAudioLayer.Engines;
		}
		else
		{
			wantedLayer = FAudioLayer.AiEngines;
		}

        FMainAudioController.RegisterAudioSource(wantedLayer, idleSource);
        FMainAudioController.RegisterAudioSource(wantedLayer, medSource);

        if (highSource != null)
        {
            FMainAudioController.RegisterAudioSource(wantedLayer, highSource);
        }

        FMainAudioController.RegisterAudioSource(wantedLayer, stopSource);

        if(surgingSource!=null){
            FMainAudioController.RegisterAudioSource(wantedLayer, surgingSource);
        }
    }

    public void CameraChange(int lastCameraId)
    {
        // Camera id 2 always selects external mode; ids 3, 1 and 0 apply only to a local player's
        // vehicle and select external, FPV and third-person settings. Any other id, or a remote
        // vehicle on 0, 1 or 3, leaves the sources unchanged.
        if (lastCameraId == 2 || (lastCameraId == 3 && vehicleController.player != null && vehicleController.player.isLocal))
        {
            SetExternalMode();
        }
        else if (lastCameraId == 1 && vehicleController.player != null && vehicleController.player.isLocal)
        {
            SetFPVMode();
        }
        else if (lastCameraId == 0 && vehicleController.player != null && vehicleController.player.isLocal)
        {
            Set3rdPersonMode();
        }
    }


    public virtual void OnDestroy()
    {
		// Removes the same set of sources SetLayer registers, then drops the event subscriptions.
		FMainAudioController.DeRegisterAudioSource(wantedLayer, idleSource);
		FMainAudioController.DeRegisterAudioSource (wantedLayer, medSource);
        if (highSource != null)
        {
            FMainAudioController.DeRegisterAudioSource(wantedLayer, highSource);
        }
        FMainAudioController.DeRegisterAudioSource(wantedLayer, stopSource);
        if (surgingSource != null)
        {
            FMainAudioController.DeRegisterAudioSource(wantedLayer, surgingSource);
        }

		DeRegisterEvents ();
    }

    /// <summary>
    /// Clamps the stored value into [1, maxEnginePitchMul], then steps toward multiplier at 0.6 per
    /// second. Example: 1 with max 1.2, multiplier 2 and deltaTime 0.02 gives 1.012; from 1.2 it
    /// gives 1.212, which the next call clamps back to 1.2, so the value exceeds the maximum by at
    /// most one step.
    /// </summary>
    public void GetEnginePowerMultiplier(float multiplier){
        enginePwUpMul = Mathf.MoveTowards(Mathf.Clamp(enginePwUpMul,1f,maxEnginePitchMul),multiplier, 0.6f*Time.deltaTime);
    }
}
