/*
 * Vehicle controller for RC models that adds servos, energy receivers and landing gears to
 * VehicleController. Start and GameSceneSetup collect the FLandingGear components on this object
 * and its children, point each at this controller, and hand the rigidbody to each servo.
 * SetupServos, run from VehicleObjectsSetup, finds servos when none are assigned and registers
 * them as vehicle objects. SetupPowerSources connects receivers and servos to the battery. Update
 * sends battery, health, speed, engine and height readings to the scene GUI, but only for the
 * local player's vehicle. OnVegetationEnter applies 1000 damage owned by the scenario player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;



public class RCVehicleController : VehicleController {
	
	public 	BasicServo[]			servos;
	public  EnergyReceiver[] 		energyReceivers;
	
	public FRCControlMode defaultControlMode=FRCControlMode.Mode2;
	public 	FLandingGear[]			landingGears;
	
	[System.NonSerialized]public bool landed=false;

	public override void Start()
	{
		base.Start();
		
		// This replaces the assigned array with the active gears found on this object and its
		// children.
		FLandingGear[] addedLanding=gameObject.GetComponentsInChildren<FLandingGear>();
		if(addedLanding!=null){
			landingGears=addedLanding;
		}
		
		if(landingGears!=null && landingGears.Length>0)
		{
			for(int i=0; i<landingGears.Length; i++)
				landingGears[i].Setup(this);
		}
		
		if(servos != null)
		for(int i=0; i<servos.Length; i++)
		{
			if(servos[i] != null)
				servos[i].ServoSetup(this_rigidbody);
		}
	}
	
	public override void Update()
	{
		base.Update();
		UpdateStatusGUI();
	}

	public virtual void UpdateStatusGUI()
	{
		if(player != GameController.localPlayer || GameController.sceneGUIController==null)
			return;
		
		PlayerGUIUpdate();
		
	}
	
	public virtual void PlayerGUIUpdate()
	{
		GameController.sceneGUIController.UpdateStatus(FGUIStatusDisplayType.Battery, battery.normalizedCharge);
		GameController.sceneGUIController.UpdateStatus(FGUIStatusDisplayType.Health, normalizedHealth);
		GameController.sceneGUIController.UpdateStatus(FGUIStatusDisplayType.Speed, thisRigidbodyVelocityMagnitude);
		GameController.sceneGUIController.UpdateStatus(FGUIStatusDisplayType.AirSpeed, thisRigidbodyAirSpeed);
		// Average engine power: for example, two engines with a total of 3000 show 1500.
		GameController.sceneGUIController.UpdateStatus(FGUIStatusDisplayType.RPMS, actualEnginesPower/engines.Length);
		GameController.sceneGUIController.UpdateStatus(FGUIStatusDisplayType.GroundHeight, groundHeight);
		GameController.sceneGUIController.UpdateStatus(FGUIStatusDisplayType.SeaHeight, seaHeight);
	}
	
	public override System.Collections.IEnumerator GameSceneSetup()
	{
		yield return StartCoroutine(base.GameSceneSetup());
		
		// Merges rather than replaces, keeping existing entries and adding newly found gears.
		// landingGears must be non-null here because ToList is called on it.
		FLandingGear[] tmpGs=gameObject.GetComponentsInChildren<FLandingGear>();
		List<FLandingGear> fGs=landingGears.ToList();
		if(tmpGs!=null){
			
			for(int i=0;i<tmpGs.Length;i++){
				if(!fGs.Contains(tmpGs[i])){
					fGs.Add(tmpGs[i]);
				}
			}
			landingGears=fGs.ToArray();
			if(landingGears!=null && landingGears.Length>0){
				for(int i=0; i<landingGears.Length; i++)
					landingGears[i].Setup(this);
			}
			
		}
		
		
		if(servos != null)
			for(int i=0; i<servos.Length; i++)
			{
				if(servos[i] != null)
					servos[i].ServoSetup(this_rigidbody);
			}
		
	}

	protected override void SetupPowerSources()
	{
		base.SetupPowerSources();
		
		// Unlike servos, receiver elements are not null-checked.
		if(energyReceivers != null && energyReceivers.Length > 0)
			for(int i=0; i<energyReceivers.Length; i++)
				energyReceivers[i].Setup(battery);
		
		if(servos != null)
			for(int i=0; i<servos.Length; i++)
				if(servos[i] != null)
					servos[i].BatterySetup(battery);
	}
	
	public override void VehicleObjectsSetup()
	{
		base.VehicleObjectsSetup();
		SetupServos();
	}
	
	public virtual void SetupServos()
	{
		// Servos are only discovered automatically when none are assigned.
		if(servos == null || servos.Length == 0)
			servos = GetComponentsInChildren<BasicServo>();
		
		if(servos == null || servos.Length == 0)
			return;
		
		for(int i = 0; i < servos.Length; i++)
		{
			if(servos[i] != null)
			{
				servos[i].Setup(this);
				// Registered so the base controller treats each servo as one of its vehicle
				// objects.
				AddVehicleObj(servos[i]);
			}
		}
	}
	
	public override void CReset (Vector3 position, Quaternion rotation = default(Quaternion))
	{
		base.CReset (position, rotation);
		// ResetVegetationPhysics is empty in this class; subclasses can override it to undo
		// vegetation effects after a reset.
		ResetVegetationPhysics();
		
	}

	bool vegDragSet=false;
	float b4vegdrag;
	
	public virtual void OnVegetationEnter()
	{
		// One damage object is created on first contact and reused for later hits.
		if(m_CollisionDmg == null)
			m_CollisionDmg = new FDamage();
		
		m_CollisionDmg.Owner = GameController.scenarioPlayer;
		m_CollisionDmg.damage = 1000;
		
		ApplyDamage(m_CollisionDmg, false);
	}
	
	public virtual void VegetationPhysics()
	{
	}
	
	
	
	public virtual void ResetVegetationPhysics()
	{
		
	}
	
	
	
}
