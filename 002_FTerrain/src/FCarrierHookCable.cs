/*
 * Moves arrestor-cable end transforms to follow a plane's hook while it is caught, then eases them
 * back to where they started. Start records each wire's world position. Hooked picks the wire
 * nearest the hook, plays a sound and starts Hooked_Co. Hooked_Co waits until the hook has crossed
 * that wire along the wire's forward axis, then copies the hook position onto the wire each frame
 * until hooked is cleared. UnHooked clears hooked, which ends that loop, and starts ResetCables.
 * Flags stop either coroutine from running twice at once.
 */
using UnityEngine;
using System.Collections;

public class FCarrierHookCable : MonoBehaviour
{

	public FVehicleHomeLandingStrip_Carrier carrier;
	public 	Transform targetPosition;													// cable/hook target position
	public 	Transform[] wireHookPos;
	public 	float maxCableZMov;
	public 	float maxCableXMov;
	/// <summary>
	/// One world position per wire, taken in Start and used by ResetCables as the return target. It
	/// stays null if wireHookPos is unassigned.
	/// </summary>
	private Vector3[] wireHookPos_start;
	
	public  bool active;
	public  bool hooked;
	private FPlaneHook aHook;
	public  FGeneralSoundEmitter emitter;
	
	public  float hookForce=5;
	public  float cableResetSpeed=3;
	
	public	FSound hookedSound;
	
	/// <summary>
	/// Index of the wire chosen in Hooked, read by Hooked_Co every frame.
	/// </summary>
	private int aCableId;
	private bool hookedRunning;
	private bool cableReady;
	private bool resettingCables;
	
	public void Start() {
		if(wireHookPos != null)
		{
			wireHookPos_start = new Vector3[wireHookPos.Length];
			
			for (int i = 0; i < wireHookPos.Length; i++) {
				wireHookPos_start [i] = wireHookPos [i].position;
			} 
		}
	
	}
	
	public void Hooked(VehicleController vc, FPlaneHook hook) {
		
		hooked = true;
		
		// Sentinel distance. If every wire is 9999 or more away, aCableId keeps its previous
		// value.
		float minDistance=9999;

		for (int i = 0; i < wireHookPos.Length; i++)
		{
			
			float distance=(hook.hookPos.position-wireHookPos [i].position).magnitude;
			
			if(distance<minDistance){
				minDistance=distance;
				aCableId=i;
			}
		} 
		
		
		if(emitter != null) emitter.Play(hookedSound);
		// If a Hooked_Co from an earlier catch is still running, this one exits at once. The
		// running loop then follows the newly chosen aCableId.
		StartCoroutine(Hooked_Co(vc, hook));
	}
	
	public void UnHooked(VehicleController vc) {
		
		hooked = false;
		StartCoroutine(ResetCables());
		if(emitter != null) emitter.Stop();
	}

	
	private IEnumerator Hooked_Co(VehicleController vc, FPlaneHook hook)
	{
		if(hookedRunning)
			yield break;
		hookedRunning=true;
		
		float zDist = -999f;
		
		// Vector3.Angle returns 0 to 180, so only the below-90 test decides the branch. Below 90
		// means the plane moves along the wire's forward.
		float velAngle=Vector3.Angle(wireHookPos [aCableId].forward,vc.this_transform.forward);
		if(Debug.isDebugBuild)Debug.Log("FCarrierHookCable velAngle = "+velAngle);
		
		while(hooked)
		{
			if(!cableReady){
				
				// Make sure cable lines up with plane before moving it
				
				var aZDist=wireHookPos [aCableId].InverseTransformPoint(hook.hookPos.position).z;
				
				// Example: at an angle of 10 the cable waits until the hook's local z is 0 or
				// more, meaning the hook has crossed the wire. From the opposite side it waits for
				// z at 0 or below.
				if(velAngle<90 && velAngle>-90){
					if(aZDist>=0){
						cableReady=true;
					}
					
				}else{
					if(aZDist<=0){
						cableReady=true;
					}
				}
			}else{
				//Hold cable end with hook
				wireHookPos [aCableId].position=hook.hookPos.position;
			}
			
			yield return null;
		}
		
		// Reset so the next catch again waits for line-up before the wire moves.
		cableReady=false;
		hookedRunning=false;
		
	}
	
	
	public IEnumerator ResetCables()
	{
		if(resettingCables)yield break;
		resettingCables=true;
		
		float dt=0;
		
		// Each wire moves by dt units per frame, and dt grows from 0 to 1 over cableResetSpeed
		// seconds. Distant wires may not reach the start in time; the last loop puts them there.
		var endTime=Time.time+cableResetSpeed;
		
		while(Time.time<=endTime)
		{
			
			// Example: with cableResetSpeed 3 and 1.5 s left, dt = 1 - 1.5/3 = 0.5, so each wire
			// moves at most 0.5 units this frame.
			dt=1-((endTime-Time.time)/cableResetSpeed);
			
			for(int i=0;i<wireHookPos.Length;i++){
				wireHookPos [i].position = Vector3.MoveTowards(wireHookPos [i].position,  wireHookPos_start [i],dt);
			}
			yield return null;
		}
		
		for (int i = 0; i < wireHookPos.Length; i++)
		{
			wireHookPos[i].position = wireHookPos_start[i];
		}

		resettingCables = false;
	}

}
