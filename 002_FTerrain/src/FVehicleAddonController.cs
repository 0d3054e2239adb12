/*
 * Manages a vehicle's addon slots and keeps the addons array index-for-index with addonSlots, so a
 * slot index is also the addon id used for selection and network routing. SetAddons only fills in
 * slot descriptors by name. ExternalSetup then wires the net view, battery and pointer, and loads
 * each flagged slot through SetupAddons and SetAddon. Selection always ends in SelectAddon, which
 * switches every other non-null addon off and reports the chosen id over the network. Addon events
 * travel packed as (addon index, addon method) and are unpacked again in OnNetworkEvent. Input is
 * bound in SetupInput and released in DisableInput, which OnDestroy also calls.
 */
using UnityEngine;

public class FVehicleAddonController: MonoBehaviour
{
	public FVehicleAddonBay[] addonSlots;
	public FVehicleAddon[] addons;
	public VehicleController controller;
	public FBattery battery;
	public bool requiresBattery;
	public bool customBattery;
	public int pickupBay;
	public bool updatePointer;
	public bool dontInstantiate;
	public bool mainPointerStatus;
	
	public FWeaponPointer	pointer;
	public RaycastHit 		hit;
	
	public InputId		addonCycleInputId = InputId.MainAddonCycle;
	
	public FInputChannel 	addonCycleInput;
	public float		addonCycleRate = 0.3f;
	
	public FInputChannel 	addon1Input;
	public FInputChannel 	addon2Input;
	public FInputChannel 	addon3Input;
	public FInputChannel 	addon4Input;
	public FInputChannel 	addon5Input;
	
	public float		addonChangePressRate;
	protected float 	addonChangeTimeNext;
	
	
	/// <summary>
	/// Reads the cached netView, which ExternalSetup assigns from this GameObject's FNetView.
	/// </summary>
	public bool isNetworkLocal{
		get{return FNetView.NetViewIsLocal(netView); }
	}
	public FNetView netView;
	
	protected float		nextAddonCycleTime;
	public int currentAddonId;
	
	public int GetSlotsCount(){
		if(addonSlots == null){
			return 0;
		}
		return addonSlots.Length;
	}
	
	/// <summary>
	/// Run this before input or selection is used. It subscribes to net events, takes the
	/// controller's battery unless customBattery is set, and sets up the pointer only for a local
	/// player. It then loads the addons and selects the lowest slot that has one. addonSlots must
	/// be non-null here, because the selection loop reads its Length.
	/// </summary>
	public void ExternalSetup(VehicleController cnt){
		netView = GetComponent<FNetView>();
		if(netView!=null){
			netView.OnNetworkEvent += OnNetworkEvent;
		}else{
			Debug.LogError(this+" has no FNetView");
		}
		
		controller = cnt;
		
		if(requiresBattery && !customBattery){
			battery = controller.battery;
		}
		
		if(controller!=null && controller.player != null && controller.player.isLocal){
			if(pointer != null){
				pointer.Setup();
			}
		}
		SetupAddons();
		
		for(int i = 0; i< addonSlots.Length;i++){
			if(addonSlots[i].hasAddon){
				SelectAddon(i);
				break;
			}
		}
	}
	
	private void OnDestroy()
	{
		if(netView!=null){
			netView.OnNetworkEvent -= OnNetworkEvent;
		}
		DisableInput();
	}
	
	public enum AddonNetEventGroup{
		AddonEvent,
		ControllerEvent
	}
	
	/// <summary>
	/// MethodGroup chooses the route. AddonEvent carries the addon index and that addon's own event
	/// id packed into Method. ControllerEvent goes to the virtual OnRemoteAddonControllerEvent. Any
	/// other group value is ignored.
	/// </summary>
	void OnNetworkEvent (FNetEvent netEvent)
	{
		byte group = netEvent.MethodGroup;
		switch((AddonNetEventGroup)group){
			case AddonNetEventGroup.AddonEvent: // an addon net event
				short addonId = -1;
				short realNetEvent = -1;
				FNetTools.Unpack(netEvent.Method, ref addonId, ref realNetEvent);
				// An index outside this side's addons array, or a null entry, is logged and
				// dropped rather than forwarded.
				if(addonId >= 0 && addonId< addons.Length){
					var addon = addons[addonId];
					if(addon!=null){
						addon.OnNetworkAddonRemoteEvent(realNetEvent, netEvent.Args);
					}else{
						Debug.LogError(string.Format("Expected net event receiver addon #{0} is NULL! --- Does the remote version exist?", addonId), controller);
					}
				}else{
					Debug.LogError(string.Format("Invalid addon event! addonId: {0}, len: {1}", addonId, addons.Length), controller);
				}
				break;
			case AddonNetEventGroup.ControllerEvent: // a addon controller net event
				OnRemoteAddonControllerEvent(netEvent.Method, netEvent.Args);
				break;
		}
	}
	
	/// <summary>
	/// Only the locally owned view sends. An addon that is not in addons gets index -1 and sends
	/// nothing. Example: the addon at index 2 sending method 5 goes out as Pack(2, 5), and
	/// receivers unpack addonId 2 and realNetEvent 5.
	/// </summary>
	public void NetworkAddonRemoteEvent(FVehicleAddon addon, short addonMethod, params FNetPacket[] args){
		if(netView!=null && netView.IsLocal){
			int addonId = System.Array.IndexOf(addons, addon);
			if(addonId>=0){
				netView.Event((byte)AddonNetEventGroup.AddonEvent, FNetTools.Pack((short)addonId, addonMethod), args);
			}
		}
	}
	
	public void RemoteAddonControllerEvent(int methodId, params FNetPacket[] args){
		if(netView!=null && netView.IsLocal){
			netView.Event((byte)AddonNetEventGroup.ControllerEvent, methodId, args);
		}
	}
	
	/// <summary>
	/// Empty hook for subclasses. SelectAddon sends method 0 here, with the selected index as an
	/// FNetDataInt.
	/// </summary>
	protected virtual void OnRemoteAddonControllerEvent(int methodId, FNetPacket[] args){
		
	}
	
	/// <summary>
	/// Reselects the lowest slot flagged hasAddon, and does nothing while addons has never been
	/// created.
	/// </summary>
	public void CReset(){
		if(addons == null){
			return;
		}
		for(int i = 0; i< addonSlots.Length;i++){
			if(addonSlots[i].hasAddon){
				SelectAddon(i);
				break;
			}
		}
	}
	
	public void SetBattery(FBattery bat){
	}
	
	/// <summary>
	/// Binds the cycle input from the player's input map, then lets each addon bind its own inputs.
	/// </summary>
	public virtual void SetupInput(){
		if(controller != null && controller.player != null){
			addonCycleInput = controller.player.GetInput(addonCycleInputId);
			if(addonCycleInput!=null){
				addonCycleInput.onInput += AddonCycleInput;	
			}
		}else{
			Debug.LogError("FVehicleAddonController SetupInput()  no controller or no player...");
		}
		
		SetupAddonInput();
	}

	/// <summary>
	/// Throttled by addonCycleRate. It steps currentAddonId forward to the next non-null addon and
	/// wraps to 0 at the end. loops counts the wraps, and the search stops after more than four so
	/// an all-null array cannot spin forever. Example: with [A, null, C], current 0 moves to 1,
	/// which is null, then to 2 and selects C. From 2 it goes to 3, wraps to 0 and selects A.
	/// addons must be non-null and non-empty.
	/// </summary>
	protected virtual void AddonCycleInput(float vl)
	{
		if(Time.time<nextAddonCycleTime){
		    return;
		}
		nextAddonCycleTime = Time.time + addonCycleRate;
		
		currentAddonId++;
		
		bool ok = false;
		int loops = 0;
		while(!ok){
			if(currentAddonId < addons.Length){
				if(addons[currentAddonId]==null){
					currentAddonId++;
				}
			}
			if((currentAddonId) >= addons.Length){
				currentAddonId = 0;
				loops++;
			}
			if(addons[currentAddonId] != null){
				ok = true;
				break;
			}
			if(loops > 4){
				break;
			}
		}
		
		// This selection is not forced, so it can still be dropped by the addonChangePressRate
		// timer.
		SelectAddon(currentAddonId);
		
		if(controller!=null && controller.player!=null && controller.player.isLocal){
			GuiSoundController.PlayClip("WeaponSwitch");
		}
	}
	
	/// <summary>
	/// Direct slot shortcuts. They are unforced, so they share SelectAddon's addonChangePressRate
	/// throttle.
	/// </summary>
	protected virtual void Addon1Input(float vl)
	{
		SelectAddon(0);
	}
	
	protected virtual void Addon2Input(float vl)
	{
		SelectAddon(1);
	}
	
	protected virtual void Addon3Input(float vl)
	{
		SelectAddon(2);
	}
	
	protected virtual void Addon4Input(float vl)
	{
		SelectAddon(3);
	}
	
	protected virtual void Addon5Input(float vl)
	{
		SelectAddon(4);
	}
	
	public void SetupAddonInput(){
		if(addons == null){
			return;
		}
		for(int i = 0; i < addons.Length;i++){
			if(addons[i] != null){
				addons[i].SetupInput();
			}
		}
	}
	
	/// <summary>
	/// The cycle input is unhooked first, so it is released even when addons is null.
	/// </summary>
	public void DisableInput(){
		
		if(addonCycleInput != null){
			addonCycleInput.onInput -= AddonCycleInput;	
		}
		if(addons == null){
			return;
		}
		for(int i = 0; i < addons.Length;i++){
			if(addons[i] != null){
				addons[i].DisableInput();
			}
		}
	}
	
	/// <summary>
	/// Only rewrites slot descriptors after destroying the current addon instances. Slot i takes
	/// resNames[i] when it is non-empty, and slots past the end of resNames or with empty names are
	/// cleared. Example: three slots with ["gun", ""] leave slot 0 flagged and slots 1 and 2 empty.
	/// Nothing is loaded until SetupAddons or SetAddon runs.
	/// </summary>
	public void SetAddons(string[] resNames){
		ClearAddons();
		for(int i =0;i<addonSlots.Length;i++){
			if(i < resNames.Length){
				if(!string.IsNullOrEmpty(resNames[i])){
					addonSlots[i].addonResourceId = MainController.addonLoader.GetAddonIdByName(resNames[i]);
					addonSlots[i].addonResourceName = resNames[i];
					addonSlots[i].hasAddon = true;
				}else{
					addonSlots[i].hasAddon = false;
				}
			}else{
				addonSlots[i].hasAddon = false;
			}
		}
	}
	
	
	/// <summary>
	/// Sizes addons to the slot count when it is missing, then loads every flagged slot. If no slot
	/// was loaded and the player is local, GameController is notified with null.
	/// </summary>
	private void SetupAddons(){
		if(addonSlots == null){
			return;
		}
		if(addons == null || addons.Length == 0 ){
			addons = new FVehicleAddon[addonSlots.Length];
		}
		
		int c = 0;
		for(int i =0;i<addonSlots.Length;i++){
			if(addonSlots[i] != null && addonSlots[i].hasAddon){
				c++;
				SetAddon(i,addonSlots[i].addonResourceName);
			}
		}
		if(controller != null && controller.player != null && c == 0 && controller.player.isLocal){
			GameController.OnVehicleAddonToggle(null);
		}
	}
	
	/// <summary>
	/// The RPC carries only the addon name, and remote copies always load it into slot 1.
	/// </summary>
	public void PickupAddon_network(FNetRPC pr){
		string nm = pr.GetArg<string>(0);
		SetAddon(1,nm, true);
	}
		
	/// <summary>
	/// Acts only for the network-local player. It sends the RPC first, then loads the addon locally
	/// into wId, which defaults to 1.
	/// </summary>
	public void PickupAddon(string nm, int wId = 1){
		if(string.IsNullOrEmpty(nm)){
			return;
		}
		if(controller!=null && controller.player != null && controller.player.isNetworkLocal){
			if(netView != null){
				netView.RPC("PickupAddon_network", nm);
			}
			SetAddon(wId,nm,true);
		}
	}
	
	/// <summary>
	/// Unless dontInstantiate is set, the slot's existing addon is destroyed and a new one is
	/// loaded by name, and an empty name just clears the slot. With dontInstantiate the slot's
	/// preassigned addon is used as is. Ids outside the slot range are ignored silently.
	/// </summary>
	public void SetAddon(int id, string addonNm, bool activate = false){
		// force arrays to specific size
		if(addons == null || addons.Length == 0 ){
			addons = new FVehicleAddon[addonSlots.Length];
		}
		
		if(id < addonSlots.Length && id >= 0){
			if(addonSlots[id] != null){
				if(!dontInstantiate){
					if(addonSlots[id].addon != null){
						addonSlots[id].addon.CDestroy();
					}
					if(string.IsNullOrEmpty(addonNm)){
						addonSlots[id].hasAddon = false;
						return;
					}
					addonSlots[id].hasAddon = true;
				
					addonSlots[id].addon = MainController.addonLoader.LoadAddon(addonNm);
				}
				if(addonSlots[id] != null){	
					addons[id] = addonSlots[id].addon;
					if(controller == null){
						Debug.LogError("FVehicleAddonController controller is null!!!!", this);
					}
					// A failed load leaves the slot flagged empty, so selection and cycling skip
					// it.
					if(addons[id] == null){
						Debug.LogError("FVehicleAddonController addons["+id+"] is null !!! ", this);
						addonSlots[id].hasAddon = false;
						return;
					}
					// Setup with the vehicle comes first, then MainSetup with this controller and
					// the slot, the PlayerSet broadcast, the AddonTrigger binding and finally
					// selection.
					addons[id].Setup(controller);
					
					var input = InputId.AddonTrigger;
					
					addons[id].MainSetup(this, addonSlots[id]);
					if(controller != null && controller.player != null && addonSlots[id].addon != null){
						addonSlots[id].addon.gameObject.BroadcastMessage("PlayerSet",controller.player, SendMessageOptions.DontRequireReceiver);
					}
					addons[id].SetInput(input);
					
					// Forcing bypasses the press-rate timer. Because of this, after SetupAddons
					// the last loaded slot is the current one.
					SelectAddon(id, true);
				}else{
					Debug.LogError("FVehicleAddonController SetAddon("+id+","+addonNm+",addonSlots["+id+"] IS NULL!!!!!!!!",this);
				}
			}
		}
	}
	
	/// <summary>
	/// Destroys and empties every slot holding this addon, then advances selection through the
	/// throttled cycle handler.
	/// </summary>
	public void RemoveAddon(FVehicleAddon add){
		for(int i = 0; i<addonSlots.Length;i++){
			if(addonSlots[i].addon == add){
				addonSlots[i].addon.CDestroy();
				addonSlots[i].addon = null;
				addonSlots[i].hasAddon = false;
				addons[i] = null;
			}
		}
		AddonCycleInput(1);
	}
	
	private void ClearAddons(){
		if(addons == null){
			return;
		}
		for(int i = 0; i< addons.Length; i++){
			if(addons[i] != null){
				addons[i].CDestroy();
			}
		}
	}
	
	/// <summary>
	/// Set only by SelectAddon.
	/// </summary>
	[System.NonSerialized]
	public FVehicleAddon currentAddon;
	
	public void SetupGUI(){
		if(addons!=null && controller!=null && controller.player != null && controller.player.isLocal){
			SetupGUI(addons);
		}
	}
	
	private void SetupGUI(FVehicleAddon[] addons){
		if(GameController.sceneGUIController!=null){
			GameController.sceneGUIController.AddonSetup(addons);
		}
	}
	
	/// <summary>
	/// The state is recorded even when there is no pointer to toggle.
	/// </summary>
	public void ToggleMainPointer(bool st){
		mainPointerStatus = st;
		if(pointer!=null){
			pointer.Toggle(st);
		}
	}
	
	int c_cnt;
	/// <summary>
	/// Unless forced, a call within addonChangePressRate of the last accepted one is ignored, and
	/// any accepted call restarts that timer. An id below addons.Length becomes currentAddonId even
	/// when its entry is null. In that case every addon is switched off and currentAddon keeps its
	/// old value. The network event is sent only when the selected entry exists.
	/// </summary>
	public void SelectAddon(int id, bool force = false){
		if(Time.time<addonChangeTimeNext && !force){
		    return;
		}
		addonChangeTimeNext = Time.time + addonChangePressRate;
		c_cnt = 0;
		
		if(id < addons.Length){
			currentAddonId = id;
			for(int i = 0; i < addons.Length; i++){
				if(addons[i] != null){
					if(i != id){
						addons[i].ToggleAddon(false);
					}else{
						currentAddon = addons[i];
						currentAddon.ToggleAddon(true);
						RemoteAddonControllerEvent(0, new FNetDataInt(id));
					}
				}
			}
		}else{
			Debug.LogError("FVehicleAddonController SelectAddon("+id+") Shitty id...");
		}
	}
	
	/// <summary>
	/// Calls Reload on each non-null addon.
	/// </summary>
	public void ReloadAddons(){
		if(addons!=null){
			for(int i = 0; i< addons.Length;i++){
				if(addons[i] != null){
					addons[i].Reload();
			    }
			}
		}
	}
}
