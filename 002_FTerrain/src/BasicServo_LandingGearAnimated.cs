/*
 * Runs a landing gear as a two-state servo. Input toggles the gear up or down, and FxUpdate moves
 * the clip between gearUpTIme and gearDownTime at a pace set by animationLength. At each end it
 * fires callbacks, switches linked vehicle objects and enables or disables the wheel colliders.
 * When the local player toggles, the change is sent through netView as ToggleGear_Remote, which
 * runs the same ToggleGear on the receiving side. SetGearState jumps straight to a state without
 * animating. ProcessInput replaces the base rotation path, so the servo transform is not turned.
 */
using UnityEngine;


public class BasicServo_LandingGearAnimated : BasicServo_Animated {
	
	public bool gearDown;
	public float gearDownTime;
	public bool animating;
	public float animationLength = 2f;
	public float gearUpTIme = 1f;
	public float animDirection = 1f;
	
	public FVehicleObject[] vo_onOnGearUp;
	public FVehicleObject[] vo_onOnGearDown;
	
	public bool disableWheels_onGearUp = true;
	
	[ContextMenuItem("Gather Wheels", "GatherWheels")]
	public WheelCollider[] wheels;
	
	public System.Action onGearUp;
	public System.Action onGearDown;
	
	float animStartTime;
	float animStartState;
	float animEndTime;
	
	float cAnimDelta;
	float cAnimState;
	
	float currentAnimRange;

	public FNetView netView;
	
	public void GatherWheels(){
		wheels = transform.root.gameObject.GetComponentsInChildren<WheelCollider>();
	}
	
	/// <summary>
	/// Builds the clip on demand if setup has not run, and returns if there is still none. Wheels
	/// are enabled before OnGearDown and disabled after OnGearUp.
	/// </summary>
	public void SetGearState(bool st){
		if(clip == null){
			SetupAnimation();
			if(clip == null)
				return;
		}
		
		gearDown = st;
		
		if(gearDown){
			clip.normalizedTime = gearDownTime;
			cAnimState = gearDownTime;
			ToggleWheels(true);
			OnGearDown();
		}
		else {
			cAnimState = gearUpTIme;
			clip.normalizedTime = gearUpTIme;
			OnGearUp();
			if(disableWheels_onGearUp){
				ToggleWheels(false);
			}
		}
	}
	
	/// <summary>
	/// Network receiver: reads the wanted state from argument 0 and animates locally without
	/// sending it on.
	/// </summary>
	void ToggleGear_Remote (FNetRPC pk){
		bool st = false;
		pk.GetArg<bool>(0, ref st);
		ToggleGear(st);
	}
	
	public void ToggleGear(bool st){
		if(clip == null){
			Debug.LogError("ToggleGear  Failed beacouse clip is null", this);
			return;
		}
		animStartTime = Time.time;
		
		// Starting from the clip's current time lets a toggle during an animation reverse from
		// where the gear is.
		animStartState = clip.normalizedTime;
		
		gearDown = st;
		
		if(gearDown){
			currentAnimRange = gearDownTime - animStartState;
			// Wheels come on as soon as lowering starts. They go off only when raising finishes,
			// in OnGearUp.
			if(disableWheels_onGearUp){
				ToggleWheels(true);
			}
		}
		else {
			currentAnimRange = gearUpTIme - animStartState;
		}
		
		// A clip at 0.25 going down to gearDownTime 1 with animationLength 2 takes 0.75*2 = 1.5 s.
		animEndTime = Time.time + (Mathf.Abs(currentAnimRange) * animationLength);
		animating = true;
	}
	
	public virtual void ToggleVOs(FVehicleObject[] objs, bool st){
		if(objs != null){
			for(int i = 0; i < objs.Length; i++){
				if(objs[i] != null){
					objs[i].on = st;
				}
			}
		}
	}
	
	public override void ProcessInput (float wi){
		if(clip != null){
			if(input == null || !input.isJoyAxisButton){
				// A press above 0.7 toggles the gear, limited by toggleRate. Only the local
				// player's vehicle toggles and broadcasts.
				if(wi > 0.7f){
					if(Time.time > nextToggleTime){
						nextToggleTime = Time.time + toggleRate; 
						
						if(controller.player.isLocal){
							ToggleGear(!gearDown);
							
							if(netView != null){
								netView.RPC("ToggleGear_Remote", gearDown);
							}
						}
					}
				}
			}
			
			// Axis-buttons act as a switch, where above 0.5 means down. Any change from the
			// current gear state is applied and sent.
			if(input != null && input.isJoyAxisButton){
				bool gearDown = false;
				
				if(wi > 0.5f){
					gearDown = true;
				}else{
					gearDown = false;
				}
				
				if(gearDown != this.gearDown){
					ToggleGear(gearDown);
					if(netView != null){
						netView.RPC("ToggleGear_Remote", gearDown);
					}
				}
			}
		}
	}
	
	public override void FxUpdate ()
	{
		if(animating){
			cAnimDelta = animEndTime - Time.time;
			
			if(cAnimDelta <= 0.002f){
				if(gearDown){
					clip.normalizedTime = gearDownTime;
					cAnimState = gearDownTime;
					OnGearDown();
				}
				else {
					cAnimState = gearUpTIme;
					clip.normalizedTime = gearUpTIme;
					OnGearUp();
				}
				
				animating = false;
			}
			else {
				cAnimState = animStartState + (currentAnimRange * (1 - (cAnimDelta / Mathf.Abs(currentAnimRange * animationLength))));
				clip.normalizedTime = cAnimState;
			}
		}
		// Overwrites fInput and fInputDelta so the base sound update, with advancedSoundInfo, gets
		// the gear position and direction.
		if(gearDown){
			fInputDelta = 1f;
		}
		else {
			fInputDelta = -1;
		}
		fInput = cAnimState;
		
		base.FxUpdate();
	}
	
	public virtual void OnGearUp(){
		if(onGearUp != null){
			onGearUp();
		}
		ToggleVOs(vo_onOnGearUp, true);
		ToggleVOs(vo_onOnGearDown, false);
		
		if(disableWheels_onGearUp){
			ToggleWheels(false);
		}
	}
	
	public virtual void OnGearDown(){
		if(onGearDown != null){
			onGearDown();
		}
		ToggleVOs(vo_onOnGearUp, false);
		ToggleVOs(vo_onOnGearDown, true);
	}
	
	public virtual void ToggleWheels(bool st){
		if(wheels != null){
			for(int i = 0; i < wheels.Length; i++){
				if(wheels[i] != null){
					wheels[i].enabled = st;
				}
			}
		}
	}
}
