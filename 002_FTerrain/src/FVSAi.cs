/*
 * Steers an AI vehicle along a race track. It turns the offset to a chosen waypoint target, plus
 * raycast obstacle readings, into values for the pitch, yaw, throttle and bank channels.
 * FixedUpdate runs the pipeline at most once per updateRate seconds. It first reads the rigidbody
 * velocity in refTransform's frame, then runs ProcessCollisionAwareness, ProcessPathInput,
 * ProcessFinalInputs and ApplyInputs in that order, each reading fields the one before it wrote.
 * NextWaypoint fills nextWaypoints from trackInfo, sets the current waypoint before the target
 * one, and then labels the path ahead as a curve or straight. PlayerSetup must bind the channels
 * and vehicle first; remoteMode or aiLock keep the loop idle.
 */
using UnityEngine;

public class FVSAi : MonoBehaviour
{
	public bool on;
	public float aiReactivity;
	/// <summary>
	/// Base per-axis distance that divides the local offset to the target once
	/// ProcessTargetWaypoint has widened it; an x offset of 5 against 10 gives 0.5.
	/// </summary>
	public Vector3 reachRange = Vector3.one; 
	public float maxDistance = 100.0f;
	/// <summary>
	/// When the vehicle is closer to the target than this, ProcessPathInput computes no new drive
	/// input.
	/// </summary>
	public float reachDistance = 10f;  
	public Vector3 posMuliplier = Vector3.one;
	public FInputStabilizer zPID, xPID, yPID, rollPID;
	public Transform actualTarget;
	public Vector3 additionalReachRange = Vector3.zero;
	public FAiTrackWaypointTarget.TargetType preferredSide;
	/// <summary>
	/// Minimum seconds between two AI updates; FixedUpdate calls in between return at once.
	/// </summary>
	public float updateRate = 0.07f;
	public float zxModifier = 0.5f;
	public float maxYAngle = 40f;
	public float rollMaxSpeed = 30f;
	public float speedModRange = 50f;
	public float speedModM = 1f;
	public FInputChannel pitch, yaw, bank, throttle;
	private Vector3 finalInput = Vector3.zero;
	/// <summary>
	/// Bank values strictly inside plus or minus this are forced to zero, so 0.25 becomes 0 with
	/// the default 0.3.
	/// </summary>
	public float bankInputDeadZone = 0.3f;
	public FRaceTrack actualPath;
	public Transform refTransform;
	public bool followPath;
	/// <summary>
	/// A component of -1 means no limit; only z is checked, against the forward local speed.
	/// </summary>
	public Vector3 actualSpeedLimit = new Vector3 (-1f, -1f, -1f);
	public bool averagePos = true;
	public Collider thisCollider;
	public bool useTrackInfo = true;
	public FAiTrackInfo trackInfo;
	/// <summary>
	/// Number of upcoming waypoint infos NextWaypoint looks up; the target waypoint comes from the
	/// second entry.
	/// </summary>
	public int wantedNextTargets = 5;
	/// <summary>
	/// When the summed sideways offset of the upcoming targets is above this, AnalizePath reports a
	/// curve.
	/// </summary>
	public float curveDetectorXThreshold = 3f;

	//collision avoid

	public float lateralRayDistance = 5f;
	public float forwardRayDistance = 10f;
	public float backRayDistance = 5f;
	public float velocityRayDistance = 8f;

	public float bankCollisionInputMultiplier = 1.0f;
	public float velocityCollisionInputMultiplier  = 1.0f;

	/// <summary>
	/// Local velocity direction scaled by how close the velocity ray hit is; it is subtracted from
	/// every final input.
	/// </summary>
	private Vector3 velocityCollisionMod = Vector3.zero;

	public float velocityCollPitchMultiplier = 1.0f;
	public float velocityCollRollMultiplier = 1.0f;
	public float velocityCollYawMultiplier = 1.0f;
	public float velocityCollHeightMultiplier = 1.0f;

	public FPlayer actualPlayer;
	public VehicleController vehicle;
	public bool remoteMode;
	public bool aiLock;

	private Vector3 diffVector3, pathDriveInputs, actualpos;
	private float deltaTime;
	private float diffMag;
	public bool playerSetup, pidSetup;
	private float updateDT, nextUpdateTime, lastUpdateTime, targetAngle, targetAngleClamped;

	public bool bankMode;

	public Vector3 velocity;
	private Vector3 worldVelocity;
	public float velMag;

	private float bankCalc, SpeedMod, xDistMod, finalInputBank, finalInputYaw, finalInputHeight, finalInputPitch;
	public bool addZInputMod;
	[SerializeField]
	private int aId;
	private FAiTrackWaypoint targetWaypoint, actualWaypoint, tmpNextWaypoint;
	private FAiTrackWaypointTarget tmpNextWaypointTarget;
	public FAiTrackWaypointTarget actualWaypointTarget, targetWaypointTarget;
	private Vector3 actualReachRange;
	private Vector3 wantedTargetPosition;

	public LayerMask rayMask;

	public Vector3 actualMainInputMod = Vector3.one;

	private FAiTrackWaypointInfo actualWpInfo, nextWpInfo;
	public FAiTrackWaypointInfo[] nextWaypoints;
	private bool trkInfoCk;

	public string actualStatus;
	public float mainDirection;
	public float mainDirection2;

	//----------- collision stuff

	private float leftCollision;
	private float rightCollision;
	private float forwardCollision;
	private float backCollision;
	private float velocityCollision;

	private Ray simpleRay;
	private RaycastHit simpleHit;

	public float bankInputCollisionMod;
	public float pitchInputCollisionMod;
	public float yawInputCollisionMod;
	public float throttleInputCollisionMod;

	public Collider lastVelCheckCollider;

	private Collider rightLeftCollider;

	void Start()
	{
		Setup ();
	}

	/// <summary>
	/// Binds the PIDs and caches the collider; it looks for an FPlayer on the same GameObject only
	/// when none is assigned yet.
	/// </summary>
	public void Setup()
	{
		PidSetup ();
		thisCollider = collider;
		if (actualPlayer == null) {
						PlayerSetup (gameObject.GetComponent<FPlayer> ());
				}
	}

	public void PidSetup()
	{
		zPID.Setup ();
		xPID.Setup ();
		yPID.Setup ();
		rollPID.Setup ();
	}

	/// <summary>
	/// An AI player that is not network-local makes this component passive (remoteMode). Otherwise
	/// the serialized channels are swapped for the player's channels with the same inputId, so
	/// those ids must be set beforehand. aiLock is raised for a local player or any player that is
	/// not network-local, which also stops FixedUpdate.
	/// </summary>
	public void PlayerSetup(FPlayer pl)
	{
		if (pl != null) {
			actualPlayer = pl;
			if (actualPlayer.isAi && !actualPlayer.isNetworkLocal) {
				remoteMode = true;
			}
			else
			{
				remoteMode = false;
				if (actualPlayer.isLocal || !actualPlayer.isNetworkLocal) {
					aiLock = true;
				}
				pitch = pl.GetInput(pitch.inputId);
				yaw = pl.GetInput(yaw.inputId) ;
				bank = pl.GetInput(bank.inputId);
				throttle = pl.GetInput(throttle.inputId);
				if(pl.actualVehicle != null)
				{
					vehicle = pl.actualVehicle;
					refTransform = pl.actualVehicle.transform;
				}else
				{
					Debug.Log("FVSAI PlayerSetup " + pl.name + " NO VEHICLE",this);
				}
			}
		}
	}

	/// <summary>
	/// Clearing the current target means the next target is picked by GetBestTargetChecked, not by
	/// side matching, when the track-info branch is not taken.
	/// </summary>
	public void ResetPath()
	{
		actualWaypointTarget = null;
		if(actualPath != null)
		{
			ProcessTargetWaypoint(actualPath.GetFirstWaypoint());
		}
	}

	void FixedUpdate()
	{
		// The pending playerSetup and pidSetup flags are handled only after this check, so they
		// wait while remoteMode or aiLock is true.
		if (Time.time < nextUpdateTime || remoteMode || aiLock) {
			return;
		}


		// Real time since the last run, about 0.07 s with the defaults, used as the PID time step
		// instead of the physics step.
		updateDT = Time.time - lastUpdateTime;
		lastUpdateTime = Time.time;
		nextUpdateTime = lastUpdateTime + updateRate;

		if (playerSetup && actualPlayer != null) {
			PlayerSetup(actualPlayer);
			playerSetup = false;
		}

		if (pidSetup) {
			PidSetup();
			pidSetup = false;
		}
		if (!on) {
			return;
		}

		deltaTime = updateDT;

		// Every later step reads refTransform or vehicle, so nothing is driven until PlayerSetup
		// has found a vehicle.
		if (refTransform == null || vehicle == null) {
			return;}
		worldVelocity = vehicle.this_rigidbody.velocity;
		velocity = refTransform.InverseTransformDirection(worldVelocity);

		// Collision data must come first because ProcessFinalInputs combines it with the path
		// inputs.
		ProcessCollisionAwareness ();

		ProcessPathInput ();
		ProcessFinalInputs ();
		ApplyInputs ();
	}

	void ProcessFinalInputs()
	{

		// Bank pushes away from the nearer wall. A left hit at 2 of 5 gives a mod of 0.4 and a
		// bank of 1 - 0.4 = 0.6; a right hit at 1 of 5 gives -0.2 and -0.8. A closer wall pushes
		// harder, and equal hits on both sides cancel to zero.
		if (bankInputCollisionMod != 0f) {
			finalInputBank = Mathf.Clamp (1f * Mathf.Sign(bankInputCollisionMod) - bankInputCollisionMod * bankCollisionInputMultiplier - velocityCollisionMod.x * velocityCollRollMultiplier, -1f, 1f);
				} else {
			finalInputBank = 0f;
				}


		if (finalInputBank > -bankInputDeadZone && finalInputBank < bankInputDeadZone) {
			finalInputBank = 0f;
				}

		finalInputYaw = pathDriveInputs.x - velocityCollisionMod.x * velocityCollYawMultiplier;

		// Optionally scales the forward input by the target waypoint's main input modifier.
		if(addZInputMod) pathDriveInputs.z *= actualMainInputMod.z;

		finalInputPitch = pathDriveInputs.z - velocityCollisionMod.z * velocityCollPitchMultiplier;
		finalInputHeight = pathDriveInputs.y - velocityCollisionMod.y * velocityCollHeightMultiplier;
	}

	/// <summary>
	/// The yaw, pitch and throttle PIDs get a target of zero, with the combined input as the
	/// measured value. The roll PID instead targets the wanted bank and measures the bank channel's
	/// current value.
	/// </summary>
	void ApplyInputs()
	{
		xPID.SetTargetValue (0f);
		yaw.SetValue (xPID.GetOutput (finalInputYaw, deltaTime));



		zPID.SetTargetValue (0f);
		pitch.SetValue(zPID.GetOutput (finalInputPitch, deltaTime));

		yPID.SetTargetValue (0f);
		throttle.SetValue (yPID.GetOutput (finalInputHeight, deltaTime));

		rollPID.SetTargetValue (finalInputBank);

		// With no wanted bank, the channel is set to zero directly, bypassing the PID.
		if (finalInputBank != 0f) {
			bank.SetValue (rollPID.GetOutput(bank.GetValue (), deltaTime));
				} else {
			bank.SetValue(0f);
				}
	}

	/// <summary>
	/// Turns the offset from the target into normalized drive inputs, or asks for the next waypoint
	/// when there is no target.
	/// </summary>
	void ProcessPathInput()
	{
		if (actualTarget != null  && refTransform != null) {
			actualpos = refTransform.position;
			// Points from the target to the vehicle; wantedTargetPosition is a snapshot taken when
			// the target was chosen.
			diffVector3 = actualpos - wantedTargetPosition;
			diffMag = diffVector3.magnitude;
			if (reachDistance < diffMag) {

				//ForwardModifier
				diffVector3 = refTransform.InverseTransformDirection (diffVector3);
				// Height uses the world-space difference, not the rotated one, so the vehicle's
				// pitch does not change the height input.
				diffVector3.y = actualpos.y - wantedTargetPosition.y;
				
				//RangeMod
				diffVector3.x = diffVector3.x / actualReachRange.x;
				diffVector3.y = diffVector3.y / actualReachRange.y;
				diffVector3.z = diffVector3.z / actualReachRange.z;
				
				//MaxValueMod
				diffVector3.x = Mathf.Clamp (diffVector3.x, -1, 1) * posMuliplier.x;
				diffVector3.z = Mathf.Clamp (diffVector3.z, -1, 1) * posMuliplier.z;

				diffVector3.y = Mathf.Clamp (diffVector3.y, -1, 1) * posMuliplier.y;

				
				
				//SlowDownMod
				float finalMod = (1 - Mathf.Abs (diffVector3.x)) * zxModifier;
				
				
				// When forward speed is over the limit, the excess as a share of speedModRange is
				// added. A limit of 20, a speed of 45 and a range of 50 give (45 - 20) / 50 = 0.5,
				// and any excess beyond the range caps at 1.
				if(actualSpeedLimit.z > -1 && velocity.z > actualSpeedLimit.z) {
					SpeedMod = Mathf.Clamp (velocity.z - actualSpeedLimit.z, 0f, speedModRange) / speedModRange ;
				}else
				{
					SpeedMod = 0f;
				}
				// Forward input shrinks when the target lies straight ahead. With x 0.5 and
				// zxModifier 0.5, finalMod is 0.25, so z 1 becomes 0.75. A sideways offset of 1
				// leaves z untouched.
				diffVector3.z = diffVector3.z - (diffVector3.z * finalMod) + SpeedMod;
				pathDriveInputs = diffVector3;
					
			} else {
				diffVector3 = Vector3.zero;
			}
			
		} else {
				

			// With no target, waypoints are fetched again from the current aId.
			if(followPath && actualPath != null) NextWaypoint(aId);
			diffVector3 = Vector3.zero;
			
		}
	}

	void SetZeroInput()
	{
		pitch.SetValue (0f);
		bank.SetValue (0f);
		yaw.SetValue (0f);
		throttle.SetValue (0f);
	}



	/// <summary>
	/// The float id is rounded to the nearest int before use.
	/// </summary>
	public void NextWaypoint(float fid) {

		if (refTransform == null || actualPath == null || trackInfo == null) {
			return;
		}

			aId = Mathf.RoundToInt (fid);

		// The array is reallocated only when the wanted count changes.
		if(nextWaypoints == null || nextWaypoints.Length != wantedNextTargets) nextWaypoints = new FAiTrackWaypointInfo[wantedNextTargets];
		
		if (wantedNextTargets > 0) {
			
			for(int i = 0; i < wantedNextTargets; i++) {
				nextWaypoints[i] = trackInfo.GetInfo (aId + i);
			}
			
			// The current waypoint is processed first because ProcessTargetWaypoint reads
			// actualWpInfo and actualWaypointTarget.
			ProcessActualWaypoint (actualPath.GetWaypoint (aId));
			
			ProcessTargetWaypoint (actualPath.GetNextWaypoint (nextWaypoints[1].id));
			
			AnalizePath ();
			
				}else {
			
			ProcessActualWaypoint (actualPath.GetWaypoint (aId));
			ProcessTargetWaypoint (actualPath.GetNextWaypoint (aId));
				}

	}

	void ProcessActualWaypoint(FAiTrackWaypoint wp)
	{
		if (refTransform == null) {
			return;
				}

		actualWaypoint = wp;

		// Takes the target nearest this object's own transform and marks it with the current time;
		// the current forward speed is then stored in the waypoint info.
		actualWaypointTarget = actualWaypoint.GetClosest (transform.position);

		if(actualWaypointTarget != null) actualWaypointTarget.Assign (Time.time);

		if (trackInfo != null && trackInfo.waypoints != null && trackInfo.waypoints.Length > 0)
		{
						actualWpInfo = trackInfo.GetInfo(actualWaypoint.inTrackId);
			actualWpInfo.lastSpeed = velocity.z;
				}else
		{
			actualWpInfo = null;
				}

		// && binds tighter than ||, so this logs when the info is missing while track info is in
		// use, or when no target was found.
		if (useTrackInfo && actualWpInfo == null || actualWaypointTarget == null)
		{
			Debug.Log("actualWpInfo || actualWaypointTarget is null " + actualWaypoint.inTrackId);
		}
	}

	void AnalizePath ()
	{
		mainDirection = 0f;
		mainDirection2 = 0f;
		
		Transform lastWp = null;
		Transform last2Wp = null;

		Vector3 thistDir = Vector3.zero;
		
		if (nextWaypoints != null && wantedNextTargets > 0) {
		
			for (int i = 0; i < nextWaypoints.Length; i++) {
			
				if (nextWaypoints [i] != null) {
				
					lastWp = actualPath.GetWaypoint (nextWaypoints [i].id).GetTargetForSideChecked (nextWaypoints [i].bestSide, false).thisTransform;
					nextWaypoints [i].waypointGO = lastWp.gameObject;
					
					if (last2Wp != null) {
						// Each target's offset from the previous one, in the previous target's
						// local frame. X offsets of 1, 1, 1.5 and 0 sum to 3.5, above the default
						// threshold of 3, giving "Right Curve".
						nextWaypoints [i].dirFromPrevious = last2Wp.InverseTransformDirection (lastWp.position - last2Wp.position);
						mainDirection += nextWaypoints [i].dirFromPrevious.x;
						
					} else {
						nextWaypoints [i].dirFromPrevious = Vector3.zero;
					}
					
					last2Wp = lastWp;
				}
			}
			
			if (mainDirection > curveDetectorXThreshold) {
				actualStatus = "Right Curve";
			} else if (mainDirection < -curveDetectorXThreshold) {
				actualStatus = "Left Curve";
			} else {
				actualStatus = "Straight Curve";
			}
		}
	}

	/// <summary>
	/// Lateral readings run from 0 to 1, smaller meaning closer. The velocity reading is 1 minus
	/// that fraction, so closer means larger. -1 marks no hit.
	/// </summary>
	void ProcessCollisionAwareness()
	{

		bankInputCollisionMod = 0f;
		pitchInputCollisionMod = 0f;
		yawInputCollisionMod = 0f;
		throttleInputCollisionMod = 0f;

		rightLeftCollider = null;

		leftCollision = -1f;
		simpleRay = new Ray (refTransform.position, -refTransform.right);
		if (Physics.Raycast (simpleRay, out simpleHit, lateralRayDistance,rayMask)) {
			rightLeftCollider = simpleHit.collider;
			leftCollision = Mathf.Clamp01(simpleHit.distance / lateralRayDistance);
				}

		rightCollision = -1f;
		simpleRay = new Ray (refTransform.position, refTransform.right);
		if (Physics.Raycast (simpleRay, out simpleHit, lateralRayDistance, rayMask)) {
			rightLeftCollider = simpleHit.collider;
			rightCollision = Mathf.Clamp01(simpleHit.distance / lateralRayDistance);
		}

		// Right hits subtract and left hits add, so the sign of bankInputCollisionMod tells which
		// side is blocked.
		if (rightCollision != -1) {
			bankInputCollisionMod -= rightCollision;
				}

		if (leftCollision != -1) {
			bankInputCollisionMod += leftCollision;
				}



		forwardCollision = -1f;
		simpleRay = new Ray (refTransform.position, refTransform.forward);
		if (Physics.Raycast (simpleRay, out simpleHit, forwardRayDistance, rayMask)) {
			forwardCollision = simpleHit.distance / forwardRayDistance;
				}

		backCollision = -1f;
		
		velocityCollision = -1f;
		simpleRay = new Ray (refTransform.position, worldVelocity.normalized);
		Debug.DrawRay (refTransform.position, worldVelocity.normalized * velocityRayDistance,Color.red);
		if (Physics.Raycast (simpleRay, out simpleHit, velocityRayDistance, rayMask)) {
			// A hit at 2 with a range of 8 gives 0.75.
			velocityCollision = 1f - (simpleHit.distance / velocityRayDistance); 
			lastVelCheckCollider = simpleHit.collider;
				}

		if (velocityCollision == -1) {
			velocityCollisionMod = Vector3.zero;
		} else {
			velocityCollisionMod = velocity.normalized * velocityCollision * velocityCollisionInputMultiplier;
		}
	}

	/// <summary>
	/// Chooses the target on the given waypoint. It uses the track-info settings when trackInfo has
	/// waypoints and actualWpInfo is set; otherwise it uses the target's own settings. It then
	/// snapshots the target position.
	/// </summary>
	void ProcessTargetWaypoint(FAiTrackWaypoint wp)
	{
		targetWaypoint = wp; 
		
		if (refTransform == null) {
			return;}
		if (trackInfo != null && trackInfo.waypoints != null && trackInfo.waypoints.Length > 0 && actualWpInfo != null) {

			nextWpInfo = trackInfo.GetInfo(targetWaypoint.inTrackId);
			trkInfoCk = true;
				}else
		{
			nextWpInfo = null;
			trkInfoCk = false;
				}
		if (useTrackInfo && trkInfoCk) {

						targetWaypointTarget = targetWaypoint.GetTargetForSideChecked (nextWpInfo.bestSide, false);

						actualMainInputMod = nextWpInfo.mainInputModifier;
						
						// Reach widens where the modifier is below 1. A reachRange of 10 on each
						// axis, additional (20, 0, 20) and modifier (0.5, 1, 1) give (20, 10, 10).
						actualReachRange = reachRange + Vector3.Scale (additionalReachRange, (Vector3.one - nextWpInfo.mainInputModifier));
						// Speed limits come from the current waypoint's info, not the target's.
						actualSpeedLimit = actualWpInfo.speedLimits;

			zxModifier = nextWpInfo.zxModifier;
				} else {

						if(actualWaypointTarget != null) {
							targetWaypointTarget = targetWaypoint.GetBestForPosition(actualWaypointTarget.type);
						}else
						{
							targetWaypointTarget = targetWaypoint.GetBestTargetChecked();
						}



						// Only this branch sets posMuliplier, and only the other branch sets
						// actualSpeedLimit; each keeps its last value otherwise.
						posMuliplier = targetWaypointTarget.inputDominance;
						
						actualReachRange = reachRange + Vector3.Scale (additionalReachRange, (Vector3.one - targetWaypointTarget.inputDominance));
			zxModifier = targetWaypointTarget.zxModifier;
				}

		actualTarget = targetWaypointTarget.thisTransform;
		
		wantedTargetPosition = actualTarget.position;
	}

	public string GetSettingReport()
	{
		string report = string.Empty;

		report += "X_PID Kp:" + xPID.Kp + " Kd:" + xPID.Kd + " Ki:" + xPID.Ki + "\nY_PID Kp:" + yPID.Kp + " Kd:" + yPID.Kd + " Ki:" + yPID.Ki + "\nZ_PID Kp:" + zPID.Kp + " Kd:" + zPID.Kd + " Ki:" + zPID.Ki +
			"\nReachRange : " + reachRange + " AddReachRange : " + additionalReachRange + "  zxModifier :" + zxModifier;
		return report;
	}

	/// <summary>
	/// Rebuilds trackInfo.waypoints from the track's totalWaypoints, copying each one's tuning; the
	/// array follows totalWaypoints order, while id keeps inTrackId.
	/// </summary>
	public void SetupTrack(FRaceTrack rt)
	{
		trackInfo.trackName = rt.gameObject.name;
		trackInfo.waypoints = new FAiTrackWaypointInfo[rt.totalWaypoints.Count];
		for (int i = 0; i < rt.totalWaypoints.Count; i++) {
			trackInfo.waypoints[i] = new FAiTrackWaypointInfo();
			trackInfo.waypoints[i].bestSide = rt.totalWaypoints[i].bestSide;
			trackInfo.waypoints[i].mainInputModifier = rt.totalWaypoints[i].mainInputModifier;
			trackInfo.waypoints[i].zxModifier = rt.totalWaypoints[i].zxModifier;
			trackInfo.waypoints[i].speedLimits = rt.totalWaypoints[i].speedLimits;
			trackInfo.waypoints[i].waypointGO = rt.totalWaypoints[i].gameObject;
			trackInfo.waypoints[i].id = rt.totalWaypoints[i].inTrackId;
				}
	}


}
