using UnityEngine;

public class FPathPlannerWaypoints : FPathPlannerBase {
	//Variables
	public int currentWaypointIndex = 0;
	public FWaypoint[] waypoints = new FWaypoint[0];
	public bool cycleWaypoints = false;
	protected bool currWaypointReached = false;
	protected float nextMoveTime = 0;
	
	//Props
	public FWaypoint CurrentWaypoint {
		get {
			return ((0 <= this.currentWaypointIndex && this.currentWaypointIndex < this.waypoints.Length) ?
					this.waypoints[this.currentWaypointIndex] : null);
		}
	}
	
	// A lane car's FResourceGO releases the lane's model when the car leaves the scene.
	protected bool leaveAtEnd = false;
	
	/// <summary>
	/// Lane traffic (FScenarioCarLaneHandler) sends each car it spawns the lane's end: it becomes the
	/// waypoint to drive to, and the car leaves the scene once there.
	/// </summary>
	public void SetTarget(Transform target) {
		FWaypoint _end = new FWaypoint();
		_end.transform = target;
		this.waypoints = new FWaypoint[] { _end };
		this.currentWaypointIndex = 0;
		this.leaveAtEnd = true;
	}
	
	/// <summary>
	/// Without cycling the index runs past the end, CurrentWaypoint becomes null and the mover
	/// stops (a lane car leaves the scene).
	/// </summary>
	public void NextWaypoint() {
		currentWaypointIndex++;
		if(leaveAtEnd && CurrentWaypoint == null) {
			Destroy(gameObject);
		}
		if(cycleWaypoints) {
			// With cycling and an empty array this takes a modulo by zero.
			this.currentWaypointIndex = this.currentWaypointIndex % this.waypoints.Length;
		}
	}
	
	/// <summary>
	/// The radius argument widens the hit distance by the mover's own size; with no waypoint this
	/// counts as reached.
	/// </summary>
	public bool CurrentWaypointReached (Vector3 position, float radius = 0) {
		FWaypoint _waypoint = this.CurrentWaypoint;
		if (_waypoint == null)
			return true;
		
		Vector3 _distance = position - _waypoint.transform.position;
		float _magnitude = _distance.magnitude - radius;
		return ( _magnitude <= _waypoint.radius );
	}
	
	public override bool SetDestination (ref FSteeringInput steering, Vector3 position, float radius = 0)
	{		
		if (!base.SetDestination (ref steering, position,radius))
			return false;
		
		bool _waypointReached = this.CurrentWaypointReached(position, radius);
		
		FWaypoint _waypoint = this.CurrentWaypoint;
		
		if (_waypoint == null)
			return false;
		
		if (_waypointReached) {
			// Enter messages fire once per arrival, and the wait timer starts then.
			if(!currWaypointReached) {
				currWaypointReached = true;
				_waypoint.enterMessages.Communicate();
				nextMoveTime = Time.time + CurrentWaypoint.waitTime;
			}
			
			// With a zero wait the mover leaves on the arrival frame.
			if(Time.time >= nextMoveTime) {
				currWaypointReached = false;
				_waypoint.exitMessages.Communicate();
				NextWaypoint();
			}
		}
		
		// Here _waypoint still holds the waypoint just left, so the next one is targeted only from
		// the following frame.
		steering.targetPosition = _waypoint.transform.position;
		steering.targetRotation = _waypoint.transform.rotation;
		steering.targetRadius = _waypoint.radius ;
		steering.targetVelocity.Set(.0f, .0f, .0f);
		// Slowing starts maxSpeed/maxAcceleration beyond the arrival radius; radius 1, speed 10
		// and acceleration 10 give 2.
		steering.slowRadius = _waypoint.radius + steering.maxSpeed/steering.maxAcceleration;
		return true;
	}
}
