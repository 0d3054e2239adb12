/*
 * Electric addon that fires an FWeaponBase. Shots come from Action when switchInput is set, and
 * from Update each frame for held input, gated by CanFireNow. By default each press fires once,
 * and allowFireHoldPress lets a held press keep firing. Weapon events are hooked in MainSetup and
 * unhooked on destroy or removal. Fire events are sent over the network as method 0 and replayed
 * on the receiving side. While the vehicle is at home, a reloadTime timer runs, and Update refills
 * the weapon once it expires.
 */
using UnityEngine;

public class FVehicleAddonWeapon : FVehicleAddonElectric {

	
	public FWeaponBase weapon;
	
	public bool loading;
	
	public float reloadTime = 3;
	
	public bool canReload = true;
	
	public float loadEndTime;
	
	public bool removeOnOutOfAmmo;
	
	public bool constantGUIUpdate;
	
	public bool allowFireHoldPress;
	/// <summary>
	/// Set by FireLocalWeapon and cleared when the input is released; without allowFireHoldPress it
	/// limits firing to one shot per press.
	/// </summary>
	bool fired;
	
	/// <summary>
	/// Last ammo count written to the label, so the label is rewritten only when the count changes.
	/// </summary>
	float lAmmo;
	
	protected bool beingDestroyed;
	
	
	
	public override void Setup (VehicleController cnt)
	{
		base.Setup (cnt);
		
		weapon.Setup(cnt);
		
	}
	
	public override void SetupAsPoolInstance (){
		
		
		base.SetupAsPoolInstance ();
		
		weapon.SetupAsPoolInstance();
	}
	
	public override void CReset (){

		base.CReset();

		// With removeOnOutOfAmmo, a reset schedules removal instead of refilling; beingDestroyed
		// stops the removal from being scheduled twice.
		if(removeOnOutOfAmmo && ! beingDestroyed){

			beingDestroyed = true;
			Invoke("DelayedDestroy", 0.5f);

		}else{
			weapon.MaxOut();

		}
	}
	
	public override void Action (){
		
		if(fired && ! actualStatus) fired = false;
		
		// Firing also requires the vehicle's normalized health to be above zero.
		if(switchInput && actualStatus && controller.normalizedHealth > 0){
			
			if(allowFireHoldPress){
				
				FireLocalWeapon();
				
			}
			else{
				if(!fired)FireLocalWeapon();
			}
			
		}
	}
	
	public override void MainSetup (FVehicleAddonController cnt, FVehicleAddonBay holder){
		
		
		base.MainSetup (cnt, holder);
		
		RegisterWeaponEvents();
	
	}



	void RegisterWeaponEvents(){
		
		if(weapon != null){
			
			// Removing each handler before adding it keeps a repeated MainSetup from subscribing
			// twice.
			weapon.onOutOfAmmo -= WeaponOutOfAmmo;
			weapon.onOutOfAmmo += WeaponOutOfAmmo;
			
			weapon.onReload -= WeaponReloaded;
			weapon.onReload += WeaponReloaded;
			
			weapon.onFire -= WeaponFire;
			weapon.onFire += WeaponFire;
		}
	}

	void DeRegisterWeaponEvents(){

		if(weapon != null){
			
			weapon.onOutOfAmmo -= WeaponOutOfAmmo;

			weapon.onReload -= WeaponReloaded;

			weapon.onFire -= WeaponFire;
		}

	}
	
	protected virtual void WeaponOutOfAmmo(){

		if(removeOnOutOfAmmo && ! beingDestroyed){
			
			beingDestroyed = true;
			Invoke("DelayedDestroy", 0.5f);

		}
		
	}

	protected override void OnDestroy (){
		
		base.OnDestroy ();
		
		

	}

	
	public override void CDestroy (){
		
		// 1 - Unregister
		DeRegisterWeaponEvents();
		
		// 2 - CDestroy
		
		base.CDestroy ();
		
		
	}

	protected virtual void DelayedDestroy(){
		
		// Runs half a second after the removal is scheduled, then clears beingDestroyed so a
		// reused pooled instance can be removed again.
		addOnController.RemoveAddon(this);
		
		beingDestroyed = false;
		
		
		// 3 - Unregister
		DeRegisterWeaponEvents();
		
	}
	
	protected virtual void WeaponReloaded(){
		UpdateGUI ();
	}
	
	protected virtual void WeaponFire(){
		
		// Sends only while the network runs and this side owns the addon.
		if(FNetwork.Running && addOnController.isNetworkLocal)
			NetworkAddonRemoteEvent(0, weapon.GetNetFireParams());
		
	}

	/// <summary>
	/// Overridden with an empty body, so no reliable input is sent; shots reach other peers through
	/// WeaponFire instead.
	/// </summary>
	protected override void SendReliableInputOverNetwork(float vl){
		
	}
	
	public override void OnNetworkAddonRemoteEvent (int methodId, FNetPacket[] args){
		
		base.OnNetworkAddonRemoteEvent (methodId, args);
		
		// Method id 0 is the fire event sent by WeaponFire.
		if(methodId == 0)weapon.FireWithNetParams(args);
		
	}
	
	protected override void Update () {
		
		base.Update();
		
		if(! active) return;
		
		// Fires only while the input is held and switchInput is off, and only when the weapon
		// reports that it can fire this frame.
		if(!switchInput && actualStatus && controller.normalizedHealth > 0){
			
			if(allowFireHoldPress){
				
				if(weapon.CanFireNow) FireLocalWeapon();
				
				if(constantGUIUpdate)
					UpdateGUI();
				
			}
			else{
				
				if(!fired){
					
					if(weapon.CanFireNow) FireLocalWeapon();
					
					if(constantGUIUpdate)UpdateGUI();
				}
			}
			
				
		}
		
		// Reload completion is polled every frame against loadEndTime.
		if(loading && Time.time > loadEndTime && weapon != null) ReloadComplete();
		
	}
	
	public override void ToggleAddon (bool st){
		
		base.ToggleAddon (st);
		
		weapon.Toggle(st);
	}
	
	
	
	protected void FireLocalWeapon(){
		
		
		fired = true;
		// Only the network-local side actually fires; other sides just refresh the GUI.
		if(addOnController.isNetworkLocal){
			
			if(! weapon.Fire()){
				
				if(weapon.MainClip.isEmpty)
					WeaponEmpty();
			}
		}
		
		if(!constantGUIUpdate)
			UpdateGUI();
	}
	
	
	
	public override void LocalPlayerGUIUpdate (){
		
		float ammo = weapon.MainClip.ammo;
		
		// For example, when the ammo is 12 and 12 was already shown, nothing is written.
		if(GameController.sceneGUIController != null && GameController.sceneGUIController.addonDisplay != null && lAmmo != ammo){
			
			// Shows a dash label while either the weapon or the at-home loading is reloading.
			if(weapon.reloading || loading)
				GameController.sceneGUIController.addonDisplay.UpdateLabel("--");
			else
				GameController.sceneGUIController.addonDisplay.UpdateLabel(string.Empty + weapon.MainClip.ammo);
			
			lAmmo = ammo;
		}
	}


	protected override void VehicleAtHome (bool st){
		
		base.VehicleAtHome(st);
		
		
		if(! canReload) return;
		
		// Example with a reloadTime of 3: arriving home at time 10 sets loadEndTime to 13, and
		// Update refills after 13. Leaving home earlier sets loading to false, so no refill
		// happens.
		if(st != loading){
			
			loading = st;
			
			if(st) loadEndTime = Time.time + reloadTime;
			
			if(IsLocal() && active)
				LocalPlayerGUIUpdate();
		}
	}

	protected virtual void ReloadComplete(){
		
		loading = false;
		
		if(weapon != null)
			weapon.MaxOut();
		
		if(IsLocal())
			LocalPlayerGUIUpdate();
	}
	
	protected virtual void WeaponEmpty(){
		
		if(canReload) return;
		
		
		
	}
	
	public override void Reload (){
		
		// Refills immediately instead of waiting for the at-home timer.
		if(canReload)
			ReloadComplete();
	}
}
