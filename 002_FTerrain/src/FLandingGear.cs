/*
 * Represents one landing gear. In Awake it registers itself in the parent RCVehicleController's
 * landingGears, and it reports ground contact through its WheelCollider. It also tracks which
 * vehicle home it stands on. OnLandingPad must be called again and again while on a pad, since
 * each call pushes leaveTime one maximumDeltaTime ahead. RepairCo repairs the controller until
 * such a call is missed, then calls ExitFromLandingPad. That call moves the current home into
 * previousLandingZone for CommunicateTakeOff.
 */
using UnityEngine;
using System.Collections;

public class FLandingGear : MonoBehaviour
{
	/// <summary>
	/// The attached VehicleController
	/// </summary>
	public VehicleController controller;
	public bool onLandingArea;
	public FVehicleHome actualLandingArea;
	public FVehicleHome previousLandingZone;
	
	public float repairRate = 5;
	
	public bool repairWhenLanded;
	public WheelCollider wheelCollider;
	
	private float leaveTime;
	private bool repairRunning;
	
	public void Awake()
	{
		
		if(wheelCollider==null){
			wheelCollider=gameObject.GetComponent<WheelCollider>();
		}
		
		if(controller==null){
			controller=gameObject.GetComponentInParent<VehicleController>();
		}
		
		if(controller!=null){
			
			// Only RC controllers keep a gear list. The array is rebuilt with this gear appended
			// unless it is already present, so no duplicates are added.
			RCVehicleController rcController=controller as RCVehicleController;
			if(rcController!=null){
				if(rcController.landingGears!=null){
					
					bool exists=false;
					
					for(int i=0;i<rcController.landingGears.Length;i++){
						
						if(rcController.landingGears[i]==this){
							exists=true;
							break;
						}
					}
					
					if(!exists){
						
						System.Collections.Generic.List<FLandingGear> gears=System.Linq.Enumerable.ToList(rcController.landingGears);
						gears.Add(this);
						
						rcController.landingGears=gears.ToArray();
						
					}
				}else{
					rcController.landingGears=new FLandingGear[1];
					rcController.landingGears[0]=this;
				}
			}
		}
		
	}
	
	public bool IsGrounded(){
		
		// Without a WheelCollider the gear never counts as grounded.
		if(wheelCollider!=null){
			return wheelCollider.isGrounded;
		}else{
			return false;
		}
		
	}
	
	public void Setup(VehicleController vc)
	{
		controller = vc;
	}
	
	public void CommunicateLanding()
	{
		if(actualLandingArea != null)
			actualLandingArea.VehicleAtHome(controller);
	}
	
	public void CommunicateTakeOff()
	{
		if(previousLandingZone != null)
			previousLandingZone.VehicleAway(controller);
	}

	public void OnLandingPad(FVehicleHome lp)
	{
		// The grace window is extended before the team check. A call from a pad this team cannot
		// use therefore still keeps a running repair loop going.
		leaveTime = Time.time+Time.maximumDeltaTime;
		
		// controller and its player must be set, as both are dereferenced here.
		if(!lp.CanUse(controller.player.teamId))
			return;
		
		if(!onLandingArea)
		{
			onLandingArea = true;
			actualLandingArea = lp;
			
			// On the very first landing, both fields name the same pad.
			if(previousLandingZone == null){
				 //First landing
				
				previousLandingZone = actualLandingArea;
			}
			
			if(repairWhenLanded)
				StartCoroutine(RepairCo());
		}
	}
	
	public void ExitFromLandingPad()
	{
		if(onLandingArea)
		{
			onLandingArea = false;
			previousLandingZone = actualLandingArea;
			actualLandingArea = null;
			
			// Clearing the flag lets the next landing start a fresh RepairCo. It does not stop a
			// loop that is still running.
			repairRunning = false;
		}
	}
	
	public IEnumerator RepairCo()
	{
		
		
		if(repairRunning)yield break;
		repairRunning=true;
		
		while(Time.time < leaveTime) 
		{
			// Repair amount is per second: with repairRate 5, one second on the pad restores 5.
			controller.Repair(repairRate*Time.deltaTime);
			yield return null;
		}
		ExitFromLandingPad();
		
		yield break;
	}

}
