/*
 * Moves the camera with a NavMeshAgent toward the ground point beneath its target and halts within
 * wantedDistance. It can also widen or narrow the field of view by distance to the target.
 * FixedUpdate drives the work: it refreshes the destination periodically, blends the FOV and
 * starts or stops the agent. Enabling and disabling snap the camera to the current area's safe
 * position taken from GameController.
 */
using UnityEngine;
using System;

public class FGameCameraAiFollow : FGameCamera
{
	public NavMeshAgent navAgent;
	public float		walkSpeed = 10;
	public float		remDist;
	public float		wantedDistance = 20;
	public float		minFovDist = 5;
	public float		maxFovDist = 50;
	public float		positionUpdateRate = .5f;
	public float		posUpdateRayLength = 100;
	public SmoothLookAt lookAtScript;
	public Transform	lastFixedPosition;
	public LayerMask	posLayerMask;

	private float 		nextPosUpdateTime;
	private FCameraOVR[ ] fcovrs;
	private Vector3		wPosition;
	private bool     	prevFovStatus;
	private bool		navAgent_pathStale;

	/// <summary>
	/// Tracks whether this script stopped the agent, so Stop and Resume are called only on
	/// transitions.
	/// </summary>
	bool stopped = true;

	private float 		distToTarget;
	private float 		distToTgtNorm;
	private float 		fovDistRange;
	private float 		fovRange;
	private float 		aFov;
	public float		fovLerpSpeed = 3;

	public override void Awake( )
	{
		base.Awake( );
		
		if (navAgent != null)
		{
			// The agent moves the camera but does not turn it.
			navAgent.updateRotation = false;
		}
		
		if (handleFov == true)
		{
			SetFovHandling( true );
		}
		
		fcovrs = GetComponentsInChildren<FCameraOVR>( );
	}

	public override void SetTarget( FCameraTargetInfo tgt )
	{
		base.SetTarget( tgt );
		
		Debug.LogWarning("FGameCameraAiFollow SetTarget ");
		if (tgt == null)
		{
			Debug.LogError("FGameCameraAiFollow SetTarget NULL TARGET ");
		}
		
		if (lookAtScript != null && hasTarget == true)
		{
			lookAtScript.target = actualTarget.targetTransform;
		}

		Vector3 tgtPos = Vector3.zero;
		if (actualTarget != null && actualTarget.targetTransform != null)
			tgtPos = actualTarget.targetTransform.position;
		
		if (fcovrs != null)
		{
			for (int i = 0; i < fcovrs.Length; i++)
			{
				// Turns each FCameraOVR child toward the target by yaw only, because the height
				// difference is zeroed. Near-zero offsets are skipped rather than normalized.
				Vector3 diff = tgtPos - fcovrs[ i ].gameObject.transform.position;
				diff = new Vector3(diff.x, 0, diff.z);
				if (diff.sqrMagnitude > .001)
				{
					diff.Normalize( );
					fcovrs[ i ].gameObject.transform.rotation = Quaternion.LookRotation(diff);
				}
			}
		}
	}

	public override void EnableCamera( bool listener )
	{
		// Teleports only when the safe position differs from the one last used.
		Transform fixedPosition = GetActualFixedPosition( );
		if (fixedPosition != lastFixedPosition)
		{
			CameraMoveToFixedPosition( fixedPosition );
		}
		
		base.EnableCamera( listener );
		
		if (navAgent != null)
		{
			navAgent.stoppingDistance = wantedDistance;
			navAgent.speed =  walkSpeed;
			navAgent.Resume( );
		}
	}

	public override void DisableCamera( )
	{
		base.DisableCamera( );
		// Parks the camera at the safe position so the next enable starts from there.
		CameraMoveToFixedPosition( GetActualFixedPosition( ) );
	}

	public virtual void CameraMoveToFixedPosition( Transform fp )
	{
		if (fp == null)
		{
			return;
		}
		
		transform.position = fp.position;
		if (navAgent != null)
		{
			navAgent.Warp(transform.position);
		}
		
		lastFixedPosition =  fp;
	}

	public virtual Transform GetActualFixedPosition( )
	{
		FAreaInfo ai = GameController.GetAreaInfo( );
		if (ai != null && ai.cameraSafePosition != null)
		{
			return ai.cameraSafePosition;
		}
		
		return null;
	}
	
	void FixedUpdate( )
	{
		// Detects handleFov turning off since the last step and restores maxFov once.
		if (handleFov == false && prevFovStatus == true)
		{
			SetFovHandling( false );
		}

		if (Time.time > nextPosUpdateTime)
		{
			UpdateDestination( );
			nextPosUpdateTime = Time.time + positionUpdateRate;
		}

		if (handleFov == true)
		{
			HandleFOV( );
		}
		
		if (navAgent != null)
		{
			navAgent_pathStale = navAgent.isPathStale;

			remDist = navAgent.remainingDistance;
			// Stops when within wantedDistance or when there is no target. Resuming needs a
			// distance strictly greater than wantedDistance, so exactly that distance changes
			// nothing.
			if (navAgent.remainingDistance < wantedDistance  || hasTarget == false)
			{
				if (stopped == false)
				{
					navAgent.Stop();
					stopped = true;
				}
			}
			
			if (hasTarget == true && stopped == true && remDist > wantedDistance)
			{
				stopped = false;
				navAgent.Resume( );
			}
		}
		
		prevFovStatus = handleFov;
	}

	/// <summary>
	/// Clamps the distance into the min/max FOV distance range and maps it linearly so that near
	/// gives maxFov and far gives minFOV. For example, with distances 5 to 50 and FOV 30 to 60, a
	/// distance of 27.5 targets 45. Each step moves the current FOV part of the way there, by
	/// deltaTime times fovLerpSpeed.
	/// </summary>
	private void HandleFOV( )
	{
		if (actualTarget != null && actualTarget.targetTransform != null)
		{
			fovDistRange = maxFovDist - minFovDist;
			fovRange = maxFov - minFOV;
			distToTarget = Vector3.Distance(transform.position, actualTarget.targetTransform.position);
			distToTarget = Mathf.Clamp(Mathf.Abs(distToTarget), minFovDist, maxFovDist);
			distToTgtNorm = (distToTarget - minFovDist) / fovDistRange;
			
			aFov = Mathf.Lerp(GetFOV( ), maxFov - (fovRange * distToTgtNorm), Time.deltaTime * fovLerpSpeed);
			
			SetFOV(aFov);
		}
	}

	void UpdateDestination( )
	{
		if (hasTarget == true)
		{
			RaycastHit hitInfo = new RaycastHit( );
			if (actualTarget != null && actualTarget.targetTransform != null)
			{
				// On a miss, wPosition keeps its previous value, which starts at the origin.
				if (Physics.Raycast(actualTarget.targetTransform.position, -Vector3.up, out hitInfo, posUpdateRayLength, posLayerMask))
				{
					wPosition =  hitInfo.point;
				}
			}
			
			if (navAgent != null)
			{
				navAgent.destination = wPosition;
			}
		}
	}
}
