/*
 * Base behaviour for equipment mounted on a vehicle. MainSetup binds it to an addon controller and
 * parents it to a bay holder. Player input then flows through OnInput into _Action, which
 * throttles by actionRate, optionally switches the GameObject and plays a sound, and finally calls
 * the overridable Action. ToggleAddon activates or deactivates the addon, and for the local player
 * it wires aim mode, pointer and GUI through GameController. Start caches the initial active and
 * actualStatus values so CReset can restore them when a pooled instance is reused.
 */
using UnityEngine;

public class FVehicleAddon : FVehicleObject {
	
	
	public FVehicleAddonType type;
	
	public bool active;
	public bool toggleGameObject;
	
	/// <summary>
	/// Minimum seconds between two actions while actualStatus is true; actions with actualStatus
	/// false are never held back by this delay.
	/// </summary>
	public float actionRate = 0.3f;
	
	public FVehicleAddonGUISettings guiSettings;
	
	public FVehicleAddonController addOnController;

	private float nextActionTime;
	
	/// <summary>
	/// When true, OnInput reacts only to a change between pressed (value above zero) and released,
	/// so holding a button acts once; when false every input call runs _Action.
	/// </summary>
	public bool switchInput;
	
	public bool actualStatus;

	/// <summary>
	/// When true, Toggle runs the action but keeps the current actualStatus instead of overwriting
	/// it with the toggle state.
	/// </summary>
	public bool actualStatusIgnoreToggle;
	
	
	public InputId aimModeInputId = InputId.AimMode;
	
	FVehicleAddonBay currentBay;
	public Transform thisTransform;
	
	public bool hasSound;
	public AudioClip soundClip;
	public FGeneralSoundEmitter source;
	
	/// <summary>
	/// When false, Toggle only runs the base toggle and leaves actualStatus and the action
	/// untouched.
	/// </summary>
	public bool actionOnToggle = true;
	
	#region caches for controllers reactivate
	/// <summary>
	/// Filled in Start and written back in CReset so a reused pooled addon starts from its authored
	/// state.
	/// </summary>
	bool startActive;
	bool startActualStatus;
	#endregion
	
	#region aimmode
	
	public bool aimModeStatus;
	public FInputChannel aimModeInput;
	
	public Material aimModeMaterial;
	public FCameraTarget aimModeCameraInfos;
	#endregion

	#region pointer
	public bool hasCustomPointer = false;
	public FWeaponPointerConfiguration pointerConfig;
	public FWeaponPointer customPointer;
	
	public System.Action onPointerSetup;
	public System.Action<bool> onPointerToggle;
	public System.Action<bool> onAimModeToggle;
	#endregion

	/// <summary>
	/// Each hook is moved onto the bay holder with the same index in MainSetup, so the bay needs at
	/// least as many holders as there are hooks.
	/// </summary>
	public Transform[] graphicHookTransforms;

	public virtual void Awake(){

		

	}

	/// <summary>
	/// Clears the callbacks and unhooks both input channels so they stop calling into a destroyed
	/// addon.
	/// </summary>
	protected override void OnDestroy (){

		onPointerSetup = null;
		onPointerToggle = null;
		onAimModeToggle = null;

		if(input != null && registerInputDelegate) input.RemoveDelegate(dg);
		if(aimModeInput != null) aimModeInput.onInput -= OnAimModeInput;
		
		base.OnDestroy();
	
	
	}

	/// <summary>
	/// Pooled instances are disabled instead of destroyed, so the same unhooking runs here; this
	/// keeps a parked instance from receiving input and callbacks from its previous owner.
	/// </summary>
	protected override void OnDisable (){

		if(isPooled){

			onPointerSetup = null;
			onPointerToggle = null;
			onAimModeToggle = null;

			if(input != null && registerInputDelegate) input.RemoveDelegate(dg);
			if(aimModeInput != null) aimModeInput.onInput -= OnAimModeInput;
		}

		base.OnDisable();
	}
	
	public override void Setup (VehicleController cnt) {
		
		base.Setup (cnt);
		
		
		
		// Points every aim camera target at the vehicle's rigidbody.
		if(aimModeCameraInfos != null) aimModeCameraInfos.SetRigidbodyToAll(cnt.this_rigidbody);
		
	
	}

	public virtual void SetupAsPoolInstance(){
	}



	public override void Start (){
		
		base.Start();
		
		if(hasSound){
			// Requires source to be assigned whenever hasSound is set.
			source.audioSource.clip = soundClip;
		}
		
		
		startActualStatus = actualStatus;
		startActive 	  = active;
		
		// MainSetup also fills this if it runs before Start.
		thisTransform = transform;
	}
	
	
	
	protected override void WillDestroyObject (){
		
		base.WillDestroyObject ();
		
		if(isPooled){
			
			// Detaches the pooled addon from the bay so it no longer sits in the vehicle's
			// hierarchy before it is disabled.
			thisTransform.parent = null;
			
			CDestroy();
		}
	}
	
	// custom destroy
	public virtual void CDestroy(){
		
		// Non-pooled addons are destroyed. Pooled ones are handed back through poolBehaviour when
		// present, or are otherwise just deactivated.
		if(!isPooled)
		{
			Destroy(gameObject);
		}
		else{
			
			if(poolBehaviour != null)
				poolBehaviour.PoolDisable(true);
			else
				gameObject.SetActive(false);
		}
	}

	public override void CReset (){

		base.CReset ();
		
		
		actualStatus = startActualStatus;
		active = startActive;
		
		// A reset always leaves aim mode off.
		ToggleAimMode(false);
	}
	
	
	public virtual void MainSetup(FVehicleAddonController cnt, FVehicleAddonBay holder){
		
		addOnController = cnt;
		controller = addOnController.controller;
		
		// 1 - set parents transform
		if(thisTransform == null) thisTransform = transform;
		
		
		// 2 - set parent transform
		currentBay = holder;
		
		// Snaps the addon onto the bay's holder, copying its position and rotation.
		thisTransform.parent = currentBay.holder;
		thisTransform.position = currentBay.holder.position;
		thisTransform.rotation = currentBay.holder.rotation;
		
		if(graphicHookTransforms != null && graphicHookTransforms.Length > 0){
			
			if(currentBay.holders == null || currentBay.holders.Length < 1){
				
				Debug.LogError("FVehicleAddon MainSetup > addon requires multiple holder transforms... ", this);
			}
			else{
				
				for (int i = 0; i < graphicHookTransforms.Length; i++) {
					
					// Hooks beyond the holder count stay where they are and each logs an error;
					// for example, three hooks and two holders place hooks zero and one and log
					// once for hook two.
					if(currentBay.holders.Length > i){
						
						graphicHookTransforms[i].position = currentBay.holders[i].position;
						graphicHookTransforms[i].rotation = currentBay.holders[i].rotation;
					}
					else{
						
						Debug.LogError("FVehicleAddon MainSetup not enough graphic holders in current weapon bay...", this);
					}
				}
			}
		}
	}


	#region Input
	public override void SetupInput (){
		
		base.SetupInput ();
		
		
		if(controller != null && controller.player != null){
			
			aimModeInput = controller.player.GetInput(aimModeInputId);
			
			if(aimModeInput != null){
				// Removing before adding prevents a double subscription if SetupInput runs more
				// than once.
				aimModeInput.onInput -= OnAimModeInput;
				aimModeInput.onInput += OnAimModeInput;
			}
		}
		
		
		if(!controller) Debug.Log("FVehicleAddon SetupInput  NOT CONTROLLER");
		
	}
	
	
	
	public override void OnInput (float vl){
		
		if(!inputActive || ! active ) return;
		
		base.OnInput (vl);
		
		// Example with switchInput set and actualStatus false: a value of 1 sets the status true
		// and acts, a repeated 1 is ignored, and a 0 sets it false and acts again.
		if(!switchInput || (vl > 0) != actualStatus) {
			
			actualStatus = (vl > 0.0f);
			
			_Action();
		}
	}
	#endregion
	
	
	#region toggle on off
	
	public virtual void ToggleAddon(bool st){
		
		// On activation for the local player, this notifies GameController, sets the aim camera
		// target and pointer, then adopts the game-wide aim mode. On deactivation only the pointer
		// is hidden, and AddonGUIToggle does nothing.
		active = st;
		
		if(st){
			
			if(IsLocal()){
				
				GameController.OnVehicleAddonToggle(this);
				
				AimModeSetup(st);
				
				PointerSetup(st);
				
				// Taking the global aim mode state keeps the player's current aim mode when
				// switching between addons.
				aimModeStatus = GameController.aimModeStatus;
				
				ToggleAimMode(aimModeStatus);
				
			}
			
		}
		else{
			
			if(IsLocal())
				PointerSetup(st);
		}
		
		AddonGUIToggle(active);
	}
	
	
	
	public virtual void PointerSetup(bool st){
		
		if(!IsLocal() || addOnController == null) return;
		
		// Runs even when st is false, so listeners are also told on deactivation.
		if(onPointerSetup != null)
			onPointerSetup();
		
		if(customPointer != null && hasCustomPointer && st){
			
			customPointer.Setup();
		}
		
		// The main pointer stays visible only when this addon has no custom pointer of its own.
		if(st)
			addOnController.ToggleMainPointer(! hasCustomPointer);
		
		
		ToggleWeaponPointer(st);
	}
	
	public virtual void ToggleWeaponPointer(bool st){
		
		if(! IsLocal()) return;

		if(onPointerToggle != null)
			onPointerToggle(st);

		// A custom pointer takes precedence; without one, the addon controller's main pointer is
		// switched.
		if(hasCustomPointer && customPointer != null)
			customPointer.Toggle(st);
		else
			addOnController.ToggleMainPointer(st);
		
	}
	
	
	public override void Toggle (bool st){
		
		base.Toggle (st);
		
		if(! actionOnToggle) return;
		
		if( ! actualStatusIgnoreToggle)
			actualStatus = st;
		
		// Silent mode: toggling never plays the action sound.
		_Action(true);
		
	
	}
	#endregion
	
	
	#region general action
	public virtual void _Action(bool silentMode){

		if(! active)return;
		
		// Blocks repeated activations within actionRate seconds; for example, with a rate of 0.3,
		// an activation at 1.0 blocks another one until 1.3.
		if(Time.time < nextActionTime && actualStatus)
			return;
		
		nextActionTime = Time.time + actionRate;
		
		// Deactivating the GameObject also stops this component's Update until it is activated
		// again.
		if(toggleGameObject)
			gameObject.SetActive(actualStatus);
		
		if(hasSound && !silentMode)
			source.Play();
		
		Action();
	}
	
	public virtual void _Action(){
		
		_Action(false);
	}
	
	
	/// <summary>
	/// Subclasses override this to do the actual work; the base version only refreshes the GUI.
	/// </summary>
	public virtual void Action(){
	
		UpdateGUI();
	}
	#endregion
	
	
	#region GUI
	
	public virtual void AddonGUIToggle(bool st){
		
		// Only activation sets up the display; deactivating leaves it as it is.
		if(! st) return;
		
		SetupGUI();
		UpdateGUI();
		
	}
	
	public virtual void SetupGUI(){
		
		if(controller != null && controller.player != null && controller.player.isLocal){
			
			
			if(GameController.sceneGUIController != null && GameController.sceneGUIController.addonDisplay != null)
				GameController.sceneGUIController.addonDisplay.Setup(guiSettings, "---");
		}
	}
	
	
	public virtual void UpdateGUI(){
		
		if(!active) return;
		
		if(IsLocal())
			LocalPlayerGUIUpdate();
		
		
	}
	
	public virtual void LocalPlayerGUIUpdate(){
		
		if(GameController.sceneGUIController != null && GameController.sceneGUIController.addonDisplay != null){
			
			
		
		}
	}
	#endregion
	
	
	#region Networking
	/// <summary>
	/// The addon controller routes the call; subclasses choose addonMethod ids that their
	/// OnNetworkAddonRemoteEvent override understands.
	/// </summary>
	protected void NetworkAddonRemoteEvent(short addonMethod, params FNetPacket[] args){
		
		if(addOnController != null)
			addOnController.NetworkAddonRemoteEvent(this, addonMethod, args);
		else
			Debug.LogWarning("Addon has no controller", this);
	}
	
	public virtual void OnNetworkAddonRemoteEvent(int methodId, FNetPacket[] args){
		
		
	}
	#endregion
	
	#region AimMode
	
	public virtual void OnAimModeInput(float vl){
		
		if(! active || aimModeCameraInfos == null || aimModeCameraInfos.disabled)return;
		
		// Each call flips aim mode whatever the input value, so a single press switches it on or
		// off.
		aimModeStatus = !aimModeStatus;
		
		ToggleAimMode(aimModeStatus);
	}
	
	public virtual void ToggleAimMode(bool st){
		
		
		// Aim mode changes only the local player's view, so remote copies ignore it.
		if(controller == null || ! IsLocal()) return;
		
		if(onAimModeToggle != null)
			onAimModeToggle(st);
		
		
		if(st)
			LocalAimModeOn();
		else
			LocalAimModeOff();
	}
	
	
	public virtual void AimModeSetup(bool st){
		
		if(aimModeCameraInfos != null){
			
			if(st){
				
				// For a remote player's addon, or when the camera info is disabled, the aim target
				// is cleared instead.
				if(IsLocal() && ! aimModeCameraInfos.disabled)
					GameController.SetAimModeCameraTarget(aimModeCameraInfos);
				else
					GameController.SetAimModeCameraTarget(null);
				
			}
			else{
				
				GameController.SetAimModeCameraTarget(null);
			}
		}
		else{
			
			GameController.SetAimModeCameraTarget(null);
		}
	}
	
	
	public virtual void LocalAimModeOn(){
		
		if(aimModeMaterial != null)
			controller.gameObject.SendMessage("ForceMaterial", aimModeMaterial, SendMessageOptions.DontRequireReceiver);
		
	}
	
	public virtual void LocalAimModeOff(){

		controller.gameObject.SendMessage("RevertMaterial", SendMessageOptions.DontRequireReceiver);
	}
	
	#endregion
	
	
	public virtual bool IsLocal(){
		
		
		// Local only when the vehicle has a player and that player is flagged local; a missing
		// controller or player counts as remote.
		if(controller != null && controller.player != null && controller.player.isLocal)
			return true;
		
		return false;
	}
	
	
	public virtual void Reload(){
		
	}
}
