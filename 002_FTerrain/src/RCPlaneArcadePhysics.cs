/*
 * Simplified plane flight model, applied each physics step in CFixedUpdate. Setup and Activate
 * bind four input channels, from the plane stabilizer's outputs when one exists and otherwise from
 * the global input controller. Activate also zeroes the stabilizer's rotation stabilization and
 * sets the rigidbody's centre of mass. It subscribes to difficulty changes and to the flap and
 * gear servo animations, which feed flapStatus and gearStatus. CFixedUpdate adds velocity-scaled
 * drag with brake, gear, flap and wind terms, a roll-scaled lift, a stabilizing force couple,
 * control torques and angular drag. DeActivate gives the stored stabilization back and drops the
 * servo subscriptions.
 */
using UnityEngine;

public class RCPlaneArcadePhysics : VehicleArcadePhysics{
	
	public FVehicleStabilizer_Plane stabilizer;
	
	/// <summary>
	/// Every Activate copies this into windForceMultiplier, replacing any value set on the
	/// instance.
	/// </summary>
	public static float defWindMultiplier=5;
	
	/// <summary>
	/// Per-axis drag coefficients (local x, y, z). lerpToDrag eases drag back to these, and
	/// advancedDragCalc blends its x and y values from them.
	/// </summary>
	public Vector3 				regDrag;
	public Vector3 				drag;
	public Vector3 				angDrag;

	
	public bool disableDefaultStabilization=true;
	public bool lerpToDrag;
	
	private float actual_rot;
	
	public Vector3 centerOfMassOffset;
	
	private 		Vector3 						prevCOG;
	public  		Vector3 						stabilizingDrag;
	private 		Vector3 						stabilizationForces;
	private 		Vector3 						stored_stab_drag;
	
	
	
	public float	windForceMultiplier=10;			// how wind affects plane vehicle
	
	private Vector3 dragDirection;
	private Vector3 dragForces;
	private Vector3 totalDrag;
	
	/// <summary>
	/// Scaled by flapStatus: at status 1, flaps add 3 to vertical drag and 0.03 to forward drag.
	/// </summary>
	public Vector3	flapDrag=new Vector3(0,3F,0.03F);
	public Vector3	gearDrag=new Vector3(0,0,0.05F);
	
	private	float wanted_elevatorCenterSetting;
	
	public float wingspan;
	public float elevatorCenterSetting;
	public float ailerons;
	public float elevator;
	public float rudder;
	public float flapStatus;
	public float gearStatus;
	
	public BasicEngine[] engines;
	
	public 	BasicServo				flaps;
	public 	BasicServo				landingGear;
	
	/// <summary>
	/// Example: wingspan 10 with flaps fully out gives 10 + 10*0.55*1 = 15.5 lift.
	/// </summary>
	public float flapWingspanIncreasePerc=0.55F;

	private Vector3 angDragForces;

	private float forwardVelo;
	private float sqrVelo;
	
	private bool grounded;
	private bool watered;
	
	private float throttle;
	
	private float brake;
	public float brakeDrag;
	
	public bool autoElevatorSystem;


	public bool advancedDragCalc;
	
	public float pitchInput;
	public float rollInput;
	
	public float rudderInput;
	public float turnInput;
	public bool advRudder;
	private Vector3 angDragDirection;

	private FInputChannel 	throttleInputCh;
	private FInputChannel 	pitchInputCh;
	private FInputChannel 	rollInputCh;
	private FInputChannel 	rudderInputCh;
	
	/// <summary>
	/// The value saved from the stabilizer, plus the settings object it was zeroed in. A non-null
	/// zeroedSettings means a value is still owed back.
	/// </summary>
	private Vector3 defaultStabilizerStabValues;
	private StabilizationSettings zeroedSettings;
	
	/// <summary>
	/// Writes the saved value back only into the object it came from, then forgets it, so a second
	/// call does nothing.
	/// </summary>
	void RestoreStabilization(){
		if(zeroedSettings!=null){
			zeroedSettings.rotationStabilization=defaultStabilizerStabValues;
			zeroedSettings=null;
		}
	}
	
	private float currentWingspan;
	private Vector3 currentWind;
	public bool proMode=true;
	public float advRudder_div=0.4F;

	public bool betterLift=false;
	
	public override void Setup(VehicleController cnt){

		Debug.LogWarning("RCPlaneArcadePhysics  Setup "+cnt.gameObject.name);
		base.Setup( cnt);
		GatherInputs();
	}	
	
	protected override void EngineArcadeOn(){
		
		base.EngineArcadeOn();
		
		if(controller.engines!=null)
		{
			for(int i = 0; i < controller.engines.Length; i++)
			{
				// Propeller engines stop applying their own torque in arcade mode; other engine
				// types are left unchanged.
				var en = controller.engines[i] as PropellerEngine;
				if(en!=null) en.applyTorque = false;
			}
		}
	}
	/// <summary>
	/// Without an assigned stabilizer or one found on the controller, input is read straight from
	/// the global input controller.
	/// </summary>
	protected void GatherInputs(){
		
		if(stabilizer==null && controller!=null){
			
			stabilizer=controller.stabilizer as FVehicleStabilizer_Plane;
		}
		
		if(stabilizer!=null){
			
			throttleInputCh		= stabilizer.throttle.output;
			pitchInputCh		= stabilizer.pitch.output;
			rollInputCh			= stabilizer.roll.output;
			rudderInputCh		= stabilizer.yaw.output;
		}else {
			Debug.LogError("RCplaneArcadePhysics Setup "+controller.gameObject.name+" NO stabilizer on PlaneController");
			
			throttleInputCh		= MainController.inputController.GetInput( InputId.Throttle	);
			pitchInputCh		= MainController.inputController.GetInput( InputId.Pitch	);
			rollInputCh			= MainController.inputController.GetInput( InputId.Bank	);
			rudderInputCh		= MainController.inputController.GetInput( InputId.Yaw	);
			
		}
	}
	protected override void OnDestroy()
	{
		// Unsubscribing stops the servos calling back into a destroyed component.
		if(flaps != null) flaps.onAnimationUpdate -= FlapAnimationUpdate;
		if(landingGear != null) landingGear.onAnimationUpdate -= LandingGearAnimationUpdate;
		base.OnDestroy();
	}
	
	void UpdateEngines(){
		if(engines!=null)
			for(int i=0;i<engines.Length;i++)engines[i].CFixedUpdate();
	}
	
	public override void Activate(){
		
		base.Activate();
		
		windForceMultiplier=defWindMultiplier;	// Forced to default
		
		if(stabilizer==null){
			
			stabilizer=controller.stabilizer as FVehicleStabilizer_Plane;
			
		}
		GatherInputs();
		
		
		// The stabilizer's own rotation stabilization is stored and zeroed so it does not fight
		// the arcade forces. DeActivate restores the stored value; a re-activation (difficulty
		// change) first gives the settings zeroed last time their value back.
		if(disableDefaultStabilization && stabilizer!=null && stabilizer.CurrentSettings!=null)
		{
			RestoreStabilization();
			defaultStabilizerStabValues=stabilizer.CurrentSettings.rotationStabilization;
			stabilizer.CurrentSettings.rotationStabilization=Vector3.zero;
			zeroedSettings=stabilizer.CurrentSettings;
		}
		
		Vector3 center=Vector3.zero;
		
		
		// Example: a centre-of-mass transform at local (0,0.1,0) with offset (0,-0.2,0) gives
		// (0,-0.1,0). Without that transform, the offset alone is used.
		if(controller.centerOfMass!=null){
			
			center=controller.centerOfMass.localPosition+centerOfMassOffset;
			
		}else{
			
			center+=centerOfMassOffset;
			
		}
		
		this_rigidbody.centerOfMass=center;
		
		// Removing before adding keeps repeated Activate calls from stacking handlers. The same
		// pattern is used for the servos below.
		MainController.onDifficultyModeChange-= HandleonDifficultyModeChange;
		MainController.onDifficultyModeChange+= HandleonDifficultyModeChange;
		
		if(flaps != null)
		{
			flaps.onAnimationUpdate -= FlapAnimationUpdate;
			flaps.onAnimationUpdate += FlapAnimationUpdate;
			// Applies the servo's present state at once, as 1 or 0, instead of waiting for its
			// next animation update.
			FlapAnimationUpdate(flaps.currentStatus, flaps.currentStatus ? 1 : 0);
		}
		
		if(landingGear != null)
		{
			landingGear.onAnimationUpdate -= LandingGearAnimationUpdate;
			landingGear.onAnimationUpdate += LandingGearAnimationUpdate;
			LandingGearAnimationUpdate(landingGear.currentStatus, landingGear.currentStatus ? 1 : 0);
		}
	}
	
	void HandleonDifficultyModeChange (FDifficultyMode obj)
	{
		// force re-activation if difficulty mode changed
		if(controller != null && controller.player == GameController.localPlayer && on)
		{
			Activate();
		}
	}
	
	public override void DeActivate()
	{
		base.DeActivate();
		
		// Restores the value saved in Activate to the settings it was taken from.
		if(disableDefaultStabilization)RestoreStabilization();
		
		if(flaps != null) flaps.onAnimationUpdate -= FlapAnimationUpdate;
		if(landingGear != null) landingGear.onAnimationUpdate -= LandingGearAnimationUpdate;
	}
	
	private void FlapAnimationUpdate(bool status, float stValue)
	{
		flapStatus = stValue;
	}
	
	private void LandingGearAnimationUpdate(bool status, float stValue)
	{
		gearStatus = stValue;
	}
	
	public override void CFixedUpdate(){
		// The channels are bound in Setup or Activate, so this must not run before one of them.
		pitchInput=pitchInputCh.GetValue();
		rollInput=rollInputCh.GetValue();
		
		turnInput=rudderInputCh.GetValue();
		throttle=throttleInputCh.GetValue();
		
		// Each step closes fixedDeltaTime of the remaining gap, about 2% at a 0.02 s step. With
		// advancedDragCalc on, drag.x and drag.y are overwritten below anyway.
		if(lerpToDrag && drag!=regDrag){
			
			drag=Vector3.Lerp(drag,regDrag,Time.fixedDeltaTime*1);
			
		}
		
		// Vehicle forward relative speed.
		forwardVelo				= Vector3.Dot( this_rigidbody.velocity , this_transform.forward );	// remove reletive velo from global velo

		sqrVelo					= forwardVelo*forwardVelo;					// square relative velo
		
		if(advancedDragCalc){
			
			// Roll is measured from upright (0) or, when inverted, from 180, so actual_rot = 1.2 -
			// |roll|/90. That gives 1.2 level, 0.7 at 45 degrees and 0.2 at 90. Drag and
			// stabilizing drag on x and y then mix their two values by this weight, so sideways
			// and vertical coefficients trade places as the plane banks. When level, the weights
			// are -0.2 and 1.2.
			if(this_transform.localEulerAngles.z<=90 || this_transform.localEulerAngles.z>=270){
				
				actual_rot=Mathf.DeltaAngle(0,this_transform.localEulerAngles.z);
				
				actual_rot=1.2F-(actual_rot*Mathf.Sign(actual_rot))/90;
				
				drag.y=(regDrag.x)*(1-actual_rot)+(regDrag.y)*actual_rot;
				stabilizingDrag.y=(stored_stab_drag.x)*(1-actual_rot)+(stored_stab_drag.y)*actual_rot;
				
				drag.x=(regDrag.y)*(1-actual_rot)+(regDrag.x)*actual_rot;
				stabilizingDrag.x=(stored_stab_drag.y)*(1-actual_rot)+(stored_stab_drag.x)*actual_rot;
				
			}else{
				
				actual_rot=Mathf.DeltaAngle(180,this_transform.localEulerAngles.z);
				
				actual_rot=1.2F-(actual_rot*Mathf.Sign(actual_rot))/90;
				drag.y=(regDrag.x)*(1-actual_rot)+(regDrag.y)*actual_rot;
				stabilizingDrag.y=(stored_stab_drag.x)*(1-actual_rot)+(stored_stab_drag.y)*actual_rot;
				
				drag.x=(regDrag.y)*(1-actual_rot)+(regDrag.x)*actual_rot;
				stabilizingDrag.x=(stored_stab_drag.y)*(1-actual_rot)+(stored_stab_drag.x)*actual_rot;
			}

		}
		
		// Velocity in local axes, so each component meets its own axis coefficient.
		dragDirection=this_transform.InverseTransformDirection( this_rigidbody.velocity );
			
		var brakeDrag_aux=new Vector3(0,0,brakeDrag*brake);
		
		brakeDrag_aux+=gearDrag*gearStatus;
		brakeDrag_aux+=flapDrag*flapStatus;
		
		totalDrag=drag+brakeDrag_aux;
		
		// Quadratic drag: local component * coefficient * total speed. Straight ahead at 10 m/s
		// with z coefficient 0.05, the force is -0.05*10*10 = -5 along forward.
		dragForces=-Vector3.Scale( dragDirection, totalDrag )*this_rigidbody.velocity.magnitude;
			
		// Converting to local space and back leaves the scaled wind a plain world-space push added
		// to the drag.
		currentWind = WeatherController.GetWind(this_transform.position) * windForceMultiplier;
		dragForces+= this_transform.InverseTransformDirection(currentWind);
		this_rigidbody.AddForce(this_transform.TransformDirection(dragForces));
			
		
		if(!grounded && !watered){
			
			// Lift factor is 1 - |roll|/90: 1 when level or fully inverted, 0 at a 90 degree bank.
			if(this_transform.localEulerAngles.z<=90 || this_transform.localEulerAngles.z>=270){
				
				actual_rot=Mathf.DeltaAngle(0,this_transform.localEulerAngles.z);
				
				actual_rot=1-(actual_rot*Mathf.Sign(actual_rot))/90;
				
			}else{
				
				actual_rot=Mathf.DeltaAngle(180,this_transform.localEulerAngles.z);
				
				actual_rot=1-(actual_rot*Mathf.Sign(actual_rot))/90;
				
			}
			
			currentWingspan=wingspan+wingspan*flapWingspanIncreasePerc*flapStatus;
			
			if(!betterLift){
				// Lift does not depend on speed here and falls as throttle rises. Example:
				// wingspan 10, level, throttle 0.5 gives 10*1*0.7 = 7 along local up.
				this_rigidbody.AddRelativeForce(0,currentWingspan*(actual_rot)*(1.2F-throttle),0);
			}else{
				this_rigidbody.AddRelativeForce(0,currentWingspan*(actual_rot),0);
			}
		}
		// Equal and opposite forces one unit behind and ahead of the pivot add no net force, only
		// torque. A sideways slide pushes the tail against it and the nose with it, turning the
		// nose toward the direction of travel.
		stabilizationForces=-Vector3.Scale(dragDirection, stabilizingDrag)*this_rigidbody.velocity.magnitude;	
		this_rigidbody.AddForceAtPosition(this_transform.TransformDirection(stabilizationForces),this_transform.position-this_transform.forward*1);	
		this_rigidbody.AddForceAtPosition(-this_transform.TransformDirection(stabilizationForces),this_transform.position+this_transform.forward*1);	
		
		if(autoElevatorSystem){
			
			if(this_transform.localEulerAngles.z<=90 || this_transform.localEulerAngles.z>=270){
								
				actual_rot=Mathf.DeltaAngle(0,this_transform.localEulerAngles.z);
				
				actual_rot=1-(actual_rot*Mathf.Sign(actual_rot))/90;
				
				// Example: elevatorCenterSetting 0.2 at a 45 degree bank gives 0.1 of trim. When
				// inverted the sign flips.
				wanted_elevatorCenterSetting=(elevatorCenterSetting)*(actual_rot);
				
			}else{
			
				actual_rot=Mathf.DeltaAngle(180,this_transform.localEulerAngles.z);
				
				actual_rot=1-(actual_rot*Mathf.Sign(actual_rot))/90;
				
				wanted_elevatorCenterSetting=-(elevatorCenterSetting)*(actual_rot);
				
			}
			
			
		}else{
			
			wanted_elevatorCenterSetting=(elevatorCenterSetting);
			
		}
			
		// Control torques scale with squared forward speed, so doubling speed quadruples
		// authority; flying backwards does not reverse them.
		this_rigidbody.AddTorque(this_transform.right*sqrVelo*elevator*(pitchInput+wanted_elevatorCenterSetting));
		this_rigidbody.AddTorque(this_transform.up*sqrVelo*rudder*turnInput);
		
		if(advRudder && proMode){
			
			// Adds roll from rudder input. With the default divisor 0.4, that is 2.5 times
			// turnInput.
			this_rigidbody.AddTorque(-this_transform.forward*sqrVelo*ailerons*(turnInput/advRudder_div));
		}
		
		
		if(!grounded && !watered){
			// The two negations cancel: roll torque about forward is sqrVelo * ailerons *
			// rollInput.
			this_rigidbody.AddTorque(-transform.forward*sqrVelo*ailerons*rollInput*-1);
		}
		
		// Very simple angular drag calcualtions
		
		angDragDirection				= this_transform.InverseTransformDirection( this_rigidbody.angularVelocity );
		
		// Same quadratic, per-axis law as linear drag, applied to angular velocity.
		angDragForces					= -Vector3.Scale( angDragDirection,  angDrag )*this_rigidbody.angularVelocity.magnitude;
		
		this_rigidbody.AddTorque(this_transform.TransformDirection(angDragForces));
	}
}
