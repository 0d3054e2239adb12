/*
 * Pickup trigger that applies an effect to the current vehicle of a qualifying player, with the
 * effect chosen by powerUpType. Triggered resolves the player from the entering object, filters by
 * isActive and localPlayerOnly, and stores the vehicle that Communicate then reads. TriggerDisable
 * hides the listed renderers and objects, or the whole object when none are listed. When
 * reactivateTime is set, it also schedules TriggerEnable to bring the trigger back.
 */
using UnityEngine;

public class FVehicleAddonTrigger : FTrigger {
	
	
	public enum AddonType{
		
		RegularAddon = 0,
		SimpleBattery = 1,
		SimpleEngine = 2,
		SimpleRepair = 3,
		AmmoReload = 4,
		None = 5
	}
	
	
	public bool isActive = true;
	public string addonName;
	public bool localPlayerOnly = true;
	public float reactivateTime;
	
	public Renderer[] toDisableRenderers;
	public GameObject[] toDisableGOs;
	
	public AddonType powerUpType;
	
	public float multiplierValue;
	public float multiplierTime;
	
	/// <summary>
	/// Minus one means no specific bay, and the addon is then picked up into bay 1.
	/// </summary>
	public int requiredAddonBayId = -1;
	
	/// <summary>
	/// These fields keep the player and vehicle from Triggered so later calls can read them.
	/// </summary>
	private FPlayer pl;
	private GameObject tmpO;
	private FPlayerTrigger plTrg;
	
	private VehicleController playerVehicle;
	
	
	void OnDestroy(){
		
		// Cancels a pending reactivation so it does not run on a destroyed object.
		CancelInvoke("TriggerEnable");
	
	}
	
	
	
	public override void Start(){
		
		base.Start();
		
		
	}
	
	
	public void GameActivate(){
		
		isActive = true;
		
		// Shows the pickup again right away instead of waiting for reactivateTime.
		TriggerEnable();
	}
	
	public void GameDeactivate(){
		
		// Only stops new pickups; visibility stays as it is.
		isActive = false;
		
	}
	
	
	public override void Communicate(GameObject obj){
		
		
		base.Communicate(obj);
		
		// The None value, and any value not listed below, has no effect.
		switch(powerUpType){
			
			
			
		case AddonType.RegularAddon:
			
			if(! string.IsNullOrEmpty(addonName) && playerVehicle != null && playerVehicle.addonController != null){
				
				
				if(requiredAddonBayId != -1)
					playerVehicle.addonController.PickupAddon(addonName, requiredAddonBayId);
				else
					playerVehicle.addonController.PickupAddon(addonName, 1);
				
			}
			
			break;
			
		
			
		case AddonType.SimpleBattery:
			
			if(playerVehicle != null)
				playerVehicle.battery.CompleteRecharge();
			
			break;
			
		case AddonType.SimpleEngine:
			
			if(playerVehicle != null){
				
				// For example, a multiplierValue of 2 with a multiplierTime of 10 applies a
				// multiplier of 2 and resets it after 10 seconds; a second pickup cancels the
				// pending reset, so the 10 seconds start over.
				playerVehicle.SetEnginesPowerUpMultiplier(multiplierValue);
				
				playerVehicle.CancelInvoke("ResetEnginesPowerUp");
				
				playerVehicle.Invoke("ResetEnginesPowerUp" , multiplierTime);
			}
			
			break;
			
		case AddonType.SimpleRepair:
			
			// multiplierValue is reused here as the repair amount.
			if(playerVehicle != null)
				playerVehicle.Repair(multiplierValue);
			
			break;

		case AddonType.AmmoReload:
			
			if(playerVehicle != null && playerVehicle.addonController != null)
				playerVehicle.addonController.ReloadAddons();
			
			break;	
		}

	}
	
	
	
	public override void Triggered (GameObject obj){
		
		Debug.Log("FvehicleAddonTrigger Triggered " + obj.name, this);
		
		
		pl = GetPlayer(obj);
		if(pl == null) Debug.Log("FvehicleAddonTrigger Triggered " + obj.name + " player is null ", this);
		
		
		// Objects without a player, an inactive trigger, and remote players while localPlayerOnly
		// is set are ignored, and playerVehicle is left unchanged.
		if(!isActive || pl == null || (localPlayerOnly && !pl.isLocal )) return;
		
		
		playerVehicle = pl.actualVehicle;
		
		base.Triggered(obj);
		
	}
	
	
	public FPlayer GetPlayer(GameObject obj){
		
		// An FPlayer on the object itself wins; otherwise the player comes from an FPlayerTrigger,
		// and null is returned if neither exists.
		plTrg = obj.GetComponent<FPlayerTrigger>();
		
		FPlayer _p = obj.GetComponent<FPlayer>();
		
		
		if(_p == null){
			
			if(plTrg != null)
				return plTrg.player;
			else
				return null;
		}
		else{
			
			return _p;
		}
	}

	
	
	public override void TriggerEnable (){
		
		if(toDisableRenderers != null || toDisableGOs != null){
			
			ToggleRenderers(true);
			
			ToggleGOs(true);
		}
		
		base.TriggerEnable ();
	}
	
	public override void TriggerDisable (){
		
		// With nothing listed to hide, the whole object is disabled instead.
		if((toDisableRenderers != null && toDisableRenderers.Length > 0) || (toDisableGOs != null && toDisableGOs.Length > 0)){
			
			ToggleRenderers(false);
			
			ToggleGOs(false);
		}
		else{
			
			ObjectDisable();
		}
		
		// A reactivateTime of zero leaves the pickup off until GameActivate is called.
		if(reactivateTime != 0)
			Invoke("TriggerEnable", reactivateTime);
		
	}
	
	
	
	public void ToggleRenderers(bool st){
		
		
		if(toDisableRenderers != null){
			
			for (int i = 0; i < toDisableRenderers.Length; i++) {
				
				if(toDisableRenderers[i] != null)
					toDisableRenderers[i].enabled = st;
			}
		}
	}
	
	public void ToggleGOs(bool st){
		
		
		if(toDisableGOs != null){
			
			for (int i = 0; i < toDisableGOs.Length; i++) {
				
				if(toDisableGOs[i] != null)
					toDisableGOs[i].SetActive(st);
			}
		}
		
	}

}
