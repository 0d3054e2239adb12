/*
 * Hook on a plane that catches carrier cables through trigger contacts and brakes the plane while
 * caught. Entering a trigger that has an FCarrierHookCable stores that cable, copies its
 * hookForce, starts HookCo and notifies the cable. HookCo applies a braking impulse each physics
 * step until the cable is gone or inactive, or speed falls to 1 or below, then calls Unhook.
 * Unhook can also come from leaving the cable's trigger or from the context menu; it detaches the
 * joint and tells the cable to reset.
 */
using UnityEngine;
using System.Collections;

public class FPlaneHook : FVehicleObject
{
	private RCVehicleController vc;
	public SpringJoint joint;
	public bool hooked;
	private bool hooking;
	private Coroutine hookRoutine;
	public float hookDamp;
	
	/// <summary>
	/// Overwritten by the cable's hookForce on every catch.
	/// </summary>
	private float hookForce=2;
	
	public float arcadeForceMultiplier = 0.5f;
	
	
	private FCarrierHookCable currentCable;
	public Transform hookPos;
	
	public void OnTriggerEnter(Collider other)
	{
		
		// Only one cable at a time: further triggers are ignored until Unhook clears currentCable.
		if(currentCable == null) {
			
			currentCable = other.gameObject.GetComponent<FCarrierHookCable>();
			
			
			
			if(currentCable != null){
				
				
				hookForce=currentCable.hookForce;
				
				Debug.Log("FPlaneHook   OnTriggerEnter other ="+other.gameObject.name);
				
				hooked=true;
				hookRoutine = StartCoroutine(HookCo());
				
				currentCable.Hooked(controller, this);
				
			}
		}
		
	}
	
	public void OnTriggerExit(Collider other) {
		
		// if frame ends and you have left collider its auto detached variable can get messed up so you should only unhook if you are formally in your attached state
		if(currentCable != null && other.gameObject == currentCable.gameObject) {
			
			Unhook();
		}
	}
	
	[ContextMenu("Unhook")]
	public void Unhook() {
		
		// The guard turns repeated calls into no-ops, for example HookCo finishing and a trigger
		// exit in the same frame.
		if(!hooked) return;
		
		Debug.Log("Unhook");
		
		if(joint)
		{
			joint.connectedBody=null;
		}
		
		hooked=false;
		
		// When called from HookCo's own end, hooking is already false, so nothing is stopped here.
		if(hooking){
			
			StopCoroutine(hookRoutine);
			hooking=false;
		}
		
		
		
		if(currentCable != null)
			currentCable.UnHooked(controller);
		
		currentCable = null;
	}
	
	public IEnumerator HookCo()
	{
		if(hooking)yield break;// prevent run twice.
		hooking=true;
		
		Debug.LogError("Hook");
		
		while(currentCable != null && controller.thisRigidbodyVelocityMagnitude > 1 && currentCable.active)
		{
			if(controller.arcadePhysics){
				// The impulse is -velocity * hookForce * fixedDeltaTime. At 20 m/s, hookForce 5
				// and a 0.02 s step, that is 2 against the motion; the default 0.5 multiplier
				// halves it in arcade mode.
				controller.this_rigidbody.AddForce(-controller.this_rigidbody.velocity*hookForce*arcadeForceMultiplier*Time.fixedDeltaTime,ForceMode.Impulse);
			}else{
				controller.this_rigidbody.AddForce(-controller.this_rigidbody.velocity*hookForce*Time.fixedDeltaTime,ForceMode.Impulse); 
			}
			
			yield return new WaitForFixedUpdate();

		}
		
		hooking=false;
		
		Unhook();
		Debug.LogError("Hook BRAKE COMPLETE");
	}
}
