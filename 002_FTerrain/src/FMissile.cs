using UnityEngine;
using System.Collections;

public class FMissile : FBullet {
	
	
	/// <summary>
	/// The ignition audio source.
	/// </summary>
	public FSound ignitionSound = null;

	/// <summary>
	/// The engine audio source.
	/// </summary>
	public FSound engineSound 	= null;
	
	
	/// <summary>
	/// The delay of the ignition, before the end of this delay the bullet move with no acceleration.
	/// </summary>
	public float ignitionDelay = 0.05f;

	/// <summary>
	/// The max speed.
	/// </summary>
	public float maxSpeed = 100f;

	/// <summary>
	/// The acceleration.
	/// </summary>
	public float acceleration = 50f;

	/// <summary>
	/// Value that indicate if the missile must use the homing lock after the launch.
	/// </summary>
	public bool isHoming = false;

	/// <summary>
	/// Value that indicates if the missile must use the proximity detonation.
	/// </summary>
	public bool proximityDetonation = false;

	/// <summary>
	/// The detonation range;
	/// </summary>
	public float proximityDetonationRange = 1.5f;

	/// <summary>
	/// The distance of the previous update, with this value is simple to found the moment where the missile is more near to the target.
	/// With this result, make the explosion.
	/// </summary>
	protected float lastTgtDistance = 0f;

	/// <summary>
	/// The target of the last update.
	/// </summary>
	protected Vector3 lastTargetPos = Vector3.zero;

	/// <summary>
	/// The target velocity.
	/// </summary>
	protected Vector3 targetVelocity = Vector3.zero;
	protected Vector3 relativeVelocity = Vector3.zero;
	protected Vector3 toTarget = Vector3.zero;
	protected Vector3 LOSRot = Vector3.zero;
	protected Vector3 interceptDir = Vector3.zero;

	/// <summary>
	/// The target prediction.
	/// </summary>
	[Range (3f, 5f)]
	public float targetPrediction = 4.0f;

	/// <summary>
	/// The max angular speed.
	/// </summary>
	public float maxAngularSpeed = 1f;

	/// <summary>
	/// The target component of this missile.
	/// </summary>
	public FTarget thisTarget = null;
	/// <summary>
	/// The lens flare.
	/// </summary>
	public LensFlare lensFlare = null;

	/// <summary>
	/// Ignition state.
	/// </summary>
	protected bool ignited = false;

	/// <summary>
	/// Ignition time.
	/// </summary>
	protected float ignitionTime = 0f;
	
	/// <summary>
	/// Current homing target.
	/// </summary>
	protected Transform homingTarget = null;
	protected float targetSpeed = 0f;
	protected float targetDist = 0f;
	

	protected override void DamagerReset () {
		base.DamagerReset();
		// Lifespan is forced to 5 after the base reset and overrides whatever the base set.
		lifeSpan = 5;
	}

	protected override void Ready () {
		base.Ready();
		
		ignited = false;
		// Until ignitionTime the missile only coasts, because DamagerUpdate leaves its velocity
		// untouched.
		ignitionTime = Time.time + ignitionDelay;
	}

	public override float InitialVelocity {
		get {
			// With any positive acceleration the missile leaves the launcher already at maxSpeed.
			if (acceleration > 0) return maxSpeed;
			return base.InitialVelocity;	
		}
	}


	public void SetTarget(FTarget target) {
		if (isHoming) {
			// MaxValue makes sure the first in-range distance is never read as moving away. Target
			// must be non-null here, and so must target.owner.
			lastTgtDistance = float.MaxValue;
			homingTarget = target._transform;
			lastTargetPos = homingTarget.position;

			if (thisTarget != null) {
				// The missile's own target marker is enabled only when the targeted player is
				// local.
				if (target.owner.isLocal) {
					thisTarget.PlayerSet(playerInfo);
					thisTarget.enabled = true;
				}
			}
		}
	}

	protected override void DamagerUpdate () {
		base.DamagerUpdate();
		
		if (_rigidbody != null) {
			if (Time.time >= ignitionTime) {
				// The first frame after ignitionTime only ignites. Steering and acceleration start
				// on the following frame.
				if (!ignited) {
					ignited = true;
					StartCoroutine(Ignite());
					if (lensFlare != null) lensFlare.enabled = true;
				}
				else {
					// Velocity towards target
					if (isHoming && homingTarget != null) {
						// Target velocity is estimated from its movement per frame. For example,
						// 0.5 units in 0.02 s gives 25 units per second. A zero deltaTime would
						// divide by zero.
						targetVelocity = ( homingTarget.position - lastTargetPos ) / Time.deltaTime;
						lastTargetPos = homingTarget.position;
						
						targetSpeed = targetVelocity.magnitude;
						relativeVelocity = targetVelocity - _rigidbody.velocity;
						toTarget = homingTarget.position - _transform.position;
						targetDist = toTarget.magnitude;
						// Line-of-sight rotation is relative velocity crossed with range, divided
						// by squared range. At zero distance the division gives non-finite values.
						LOSRot = Vector3.Cross(relativeVelocity, toTarget) / Vector3.Dot(toTarget, toTarget);
						// The steering heading is built from the prediction-scaled relative
						// velocity crossed with the line-of-sight rotation.
						interceptDir = - Vector3.Cross(targetPrediction * relativeVelocity, LOSRot).normalized;
						
						// The turn per frame is capped at maxAngularSpeed times deltaTime, in
						// degrees, since RotateTowards takes degrees.
						normalVel = Quaternion.RotateTowards(_transform.rotation, Quaternion.LookRotation(interceptDir), Time.deltaTime * maxAngularSpeed ) * Vector3.forward;
						
						// Proximity detonation logic
						if (proximityDetonation) {
							if (targetDist <= proximityDetonationRange) {
								// Fires on the first in-range frame where the distance grows
								// again, just past the closest approach. Only the network-local
								// copy calls Hit.
								if (lastTgtDistance < targetDist) {
									if (IsNetworkLocal) Hit(null, _transform.position , _transform.forward);
								}
								lastTgtDistance = targetDist;	
							}
						}
					}
					// Speed moves toward maxSpeed by acceleration per second along normalVel. For
					// example, 50 at 0.02 s adds 1 per frame.
					_rigidbody.velocity = Vector3.MoveTowards(normalVel * speed, normalVel * maxSpeed, Time.deltaTime * acceleration);
				}
			}
		}
	}
	
	protected virtual IEnumerator Ignite() {
		if (soundEmitter != null) {
			if (ignitionSound != null) {
				soundEmitter.Play(ignitionSound);
				float clipLength = ignitionSound.clip.length;
				// Waits out the ignition clip frame by frame, then starts the engine sound.
				while (clipLength > Time.deltaTime) {
					yield return null;
					clipLength -= Time.deltaTime;
				}
			}
			
			if (engineSound != null) soundEmitter.Play(engineSound);
		}
		
		ignited = true;
	}

	protected override void DamagerStart () {
		base.DamagerStart();
		if (lensFlare != null) lensFlare.enabled = false;
	}
	
	protected override void DamagerResetToStartValues () {
		base.DamagerResetToStartValues();
		
		// Clearing ignited makes the next update past ignitionTime run ignition again.
		ignited = false;
	}
	
	protected override void DamagerDestroy () {
		if (soundEmitter != null) {
			soundEmitter.Stop();
		}

		// Clear the target
		if (thisTarget != null && thisTarget.enabled) {
			thisTarget.enabled = false;
		}
		
		base.DamagerDestroy();
	}
}
