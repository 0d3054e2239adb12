/*
 * Moves a transform toward targets given by a path planner. Each frame UpdateMover copies this
 * mover's limits and velocity into the steering input, lets the planner set the target, and passes
 * FSteering's arrive output to Steer. Steer moves and turns the transform, keeping ground movers
 * level, and feeds speed to the engine sound while the engine is on.
 */
using UnityEngine;

public class FMoverKinematic : FMoverBase {
	
	public FPathPlannerBase pathPlanner;
	protected FSteering steering;
	
	public Transform transformToMove;
	
	//Kinematic props
	public float maxAcceleration = 10;
	public float maxDeceleration = 15;
	public float maxSpeed = 10;
	public float maxAngularAcceleration = 100;
	public float timeToTargetSpeed = 0.1f;
	
	protected Vector3 currentVelocity = Vector3.zero;
	
	//INPUTS and  Variables
	protected FSteeringInput sIN;
	
	public bool movesOnGround = true;
	
	//SOUND
	public EngineSoundController engineSoundCtrl;
	
	/// <summary>
	/// Smoothed alignment between the desired direction and level forward, kept from -1 to 1; it
	/// scales ground speed.
	/// </summary>
	protected float steeringDot = 0;
	
	private bool engineOn = false;
	
	void Reset () {
		if (engineSoundCtrl == null)
			engineSoundCtrl = gameObject.GetComponent<EngineSoundController> ();
	}
	
	void Awake () {
		steering = new FSteering();
	}
	
	public override void MoverOn() {
		base.MoverOn();
		if(!engineOn && engineSoundCtrl != null) {
			engineOn = true;
			engineSoundCtrl.EngineOn();
		}
	}
	
	public override void MoverOff() {
		base.MoverOff();
		if(engineOn && engineSoundCtrl != null) {
			engineOn = false;
			engineSoundCtrl.EngineOff();
		}
	}
	
	public override void UpdateMover() {
		base.UpdateMover();
		sIN.mover = transformToMove;
		sIN.moverVelocity = currentVelocity;
		sIN.maxAcceleration = maxAcceleration;
		sIN.maxSpeed = maxSpeed;
		sIN.maxAngularAcceleration = maxAngularAcceleration;
		sIN.timeToTarget = timeToTargetSpeed;
		// The planner writes target fields into sIN; on false Steer is skipped and the transform
		// stays put this frame.
		if(pathPlanner.SetDestination(ref sIN, transformToMove.position)) {
			Steer(steering.GetSteeringToArrive(sIN, Time.deltaTime));
		}
	}
	
	public override void Steer(FSteeringOutput steering) {
		// Scales the Lerp rate below: at 60 fps and maxAcceleration 10 the factor is about 0.0028
		// per frame, and maxDeceleration applies instead when alignment is dropping.
		float deltaTimeSquared = Time.deltaTime * Time.deltaTime;
		
		//On ground we only want rotation on one axis.
		if(movesOnGround) {
			steering.angular.x = 0;
			steering.angular.z = 0;
			
			float velocityMagnitude = steering.linear.magnitude;
			
			//No vertical movement needed.
			steering.linear.y = 0;
			steering.linear.Normalize();
			//Remove vertical deiection component.
			Vector3 _tmpForwardNoY = transformToMove.forward;
			// Motion uses only level forward, so a target behind makes steeringDot negative and
			// the mover backs up.
			_tmpForwardNoY.y = 0;
			_tmpForwardNoY.Normalize();
			
			//Check where is the desired directions according to our forward movement.
			float _calculatedLinearDot = Vector3.Dot(steering.linear, _tmpForwardNoY);
			//Apply an acceleration/deceleration multipler.
			steeringDot = Mathf.Lerp(steeringDot, _calculatedLinearDot, 
				(_calculatedLinearDot < steeringDot ? maxDeceleration : maxAcceleration) *
				deltaTimeSquared);
			//Set the new velocity
			this.currentVelocity = _tmpForwardNoY * (steeringDot * velocityMagnitude);
			//Apply Linear Movement
			transformToMove.position += currentVelocity* Time.deltaTime;
		} else {
			this.currentVelocity += steering.linear * Time.deltaTime;
			//Apply Linear Movement
			transformToMove.position += currentVelocity * Time.deltaTime;
		}
		
		//Apply Angular
		transformToMove.rotation = Quaternion.Slerp(transformToMove.rotation, steering.angular, Time.deltaTime);
		
		//Engine Sound Emulation
		if(engineSoundCtrl != null && engineOn) {
			// Speed as a fraction of maxSpeed drives the engine sound.
			engineSoundCtrl.FixedEngineUpdate(this.currentVelocity.magnitude / maxSpeed);
			engineSoundCtrl.EngineUpdate();
		}
	}
}
