/*
 * Marks one point on a race track with a three-by-three grid of child targets and hands callers a
 * target to aim at. SetTargetPositions creates or repositions the nine targets across wantedSize.
 * ColliderSetup and SetupTrigger make a trigger volume whose message carries inTrackId.
 * GetBestForPosition picks a target from the last target's column, the previous wanted side and a
 * line-of-sight test to the next waypoint. It passes the search to GetBestTargetChecked or
 * GetTargetForSideChecked, which try a column as Mid, Up, Low through TargetIsFree and GetTarget,
 * and may reserve the target at Time.time.
 */
using UnityEngine;

public class FAiTrackWaypoint : MonoBehaviour 
{
	public enum TrackSideInfo
	{
		Left,
		Center,
		Right,
		None
	};
	/// <summary>
	/// Copied into every target by SetMainInputModToAllTargets.
	/// </summary>
	public float zxModifier;
	/// <summary>
	/// Copied into each target's inputDominance by SetMainInputModToAllTargets.
	/// </summary>
	public Vector3 mainInputModifier = Vector3.one;
	/// <summary>
	/// Keeps FlipRotation from adding 180 degrees twice; only RestoreRotation clears it.
	/// </summary>
	public bool flipped;
	
	/// <summary>
	/// Sent as a float in the trigger message built by SetupTrigger, so id 7 becomes 7f.
	/// </summary>
	public int inTrackId;
	
	// 9 points, starts at bottom left and move positive on X, then on Y
	public FAiTrackWaypointTarget[] targets;
	public FRaceTrack raceTrack;
	public FTrackSegment segment;
	
	public FAiTrackWaypoint nextWaypoint;
	public FAiTrackWaypoint prevWaypoint;
	public LayerMask rayMask;
	public Vector3 speedLimits = new Vector3(-1f,-1f,-1f);
	/// <summary>
	/// Only x and y are used: the grid spans half of each on either side of the waypoint's centre.
	/// </summary>
	public Vector3 wantedSize;
	/// <summary>
	/// Size given to the box collider, set apart from the target grid's wantedSize.
	/// </summary>
	public Vector3 wantedSizeTrigger;
	/// <summary>
	/// Cached collider; ColliderSetup finds or adds it when the cache is null, which includes after
	/// ClearCollider destroyed it.
	/// </summary>
	BoxCollider mainCollider;
	
	public FTrigger trigger;
	
	/// <summary>
	/// Column preferred by GetBestTarget and GetBestTargetChecked; both return null when it is
	/// None.
	/// </summary>
	public TrackSideInfo bestSide = TrackSideInfo.Center;
	/// <summary>
	/// Scratch value rewritten on every GetBestForPosition call; it picks which target of the next
	/// waypoint the line test aims at.
	/// </summary>
	TrackSideInfo nextWpBest;
	
	/// <summary>
	/// Filled by RecordRot; FlipRotation and RestoreRotation both read it, so RecordRot must run
	/// first or they use a zero rotation.
	/// </summary>
	Vector3 originalRotation;
	
	/// <summary>
	/// Scratch flag reset on every GetBestForPosition call.
	/// </summary>
	bool lineCheck;
	
	public void RecordRot()
	{
		// We assume the forward of the road went where we need it
		originalRotation = this.transform.localEulerAngles;
	}
	
	public void FlipRotation()
	{
		if (!flipped)
		{
			flipped = true;
			// Works from the recorded rotation, not the current one: a recorded y of 30 gives 210,
			// however the transform was turned since.
			this.transform.localEulerAngles = new Vector3(originalRotation.x, originalRotation.y + 180f, originalRotation.z);
		}
	}
	
	public void RestoreRotation()
	{
		// Unconditional, so it also snaps back any rotation made after RecordRot, flipped or not.
		flipped = false;
		this.transform.localEulerAngles = originalRotation;
	}
	
	public void SetMainInputModToAllTargets()
	{
		// A null array is skipped; each target gets the same two values.
		if (this.targets != null)
		{
			for(int i = 0;i < this.targets.Length;i++)
			{
				this.targets[i].inputDominance = this.mainInputModifier;
				this.targets[i].zxModifier = this.zxModifier;
			}
		}
	}
	
	public void InvertOrder()
	{
		// Only Left and Right swap; Center and None are left as they are.
		if (bestSide == TrackSideInfo.Left)
		{
			bestSide = TrackSideInfo.Right;
		}
		else if (bestSide == TrackSideInfo.Right)
		{
			bestSide = TrackSideInfo.Left;
		}
	}
	
	public void ClearTriggers()
	{
		// DestroyImmediate removes the components at once, including in edit mode. The cached
		// trigger field then compares equal to null under Unity's rules, so SetupTrigger finds or
		// adds a fresh one.
		FTrigger[] triggers = gameObject.GetComponents<FTrigger>();
		
		if (triggers != null)
		{
			for(int i = 0;i < triggers.Length;i++)
			{
				DestroyImmediate(triggers[i]);
			}
		}
	}
	
	public void SetupTrigger()
	{
		if (this.trigger == null)
		{
			// Try to find a trigger, if not found, create one
			this.trigger = this.gameObject.GetComponent<FTrigger>();
			if (this.trigger == null)
			{
				this.trigger = this.gameObject.AddComponent<FTrigger>();	
			}
		}
		
		// A new handler replaces any old one on each call, so the trigger always carries exactly
		// one message.
		this.trigger.toTriggererMessages = new FGeneralObjMessageHandler();
		this.trigger.toTriggererMessages.messages = new FGeneralObjMessage[1];
		this.trigger.toTriggererMessages.messages[0] = new FGeneralObjMessage();
		this.trigger.toTriggererMessages.messages[0].ready = true;
		this.trigger.toTriggererMessages.messages[0].message = "NextWaypoint";
		this.trigger.toTriggererMessages.messages[0].messageType = FGeneralObjMessageType.Value;
		// The id travels as a float in commValue.
		float value = (float)this.inTrackId;
		this.trigger.toTriggererMessages.messages[0].commValue = value;
		
		gameObject.layer = LayerMask.NameToLayer("RemoteOnlyCollision");
	}
	
	public void ColliderSetup()
	{
		if (this.mainCollider == null)
		{
			// Try to find a collider, if not found, create one
			this.mainCollider = this.gameObject.GetComponent<BoxCollider>();
			if (this.mainCollider == null)
			{
				this.mainCollider = this.gameObject.AddComponent<BoxCollider>();	
			}
		}
		
		// The box keeps the collider's default centre; only its size follows wantedSizeTrigger.
		this.mainCollider.size = new Vector3(wantedSizeTrigger.x,wantedSizeTrigger.y,wantedSizeTrigger.z);
		// As a trigger it reports overlaps and does not block movement.
		this.mainCollider.isTrigger = true;
		
		
	}
	
	public void ClearCollider()
	{
		// Removes every BoxCollider on the object, not only the cached one; ColliderSetup will
		// re-find or re-add one afterwards.
		Collider[] colls = gameObject.GetComponents<BoxCollider>();
		
		if (colls != null)
		{
			for(int i = 0;i < colls.Length;i++)
			{
				DestroyImmediate(colls[i]);
			}
		}
	}
	
	public void CreateCompleteWaypoint()
	{
		// Builds the collider and target grid only; the trigger message still needs SetupTrigger.
		ColliderSetup();
		SetTargetPositions();
	}
	
	public void SetTargetPositions()
	{
		// Needs targets to be an array of at least nine slots. Filled slots keep their type and
		// name and are only moved. Empty slots get a new child object named and typed for that
		// grid cell. Index is row*3+column, with rows Low, Mid, Up and columns Left, Central,
		// Right. With wantedSize (10,4,z), LowLeft lands at (-5,-2,0), MidCentral at (0,0,0) and
		// UpRight at (5,2,0).
		Transform target;
		GameObject targetGO;
		
		Vector3 pos = Vector3.zero;

		if (this.targets[0] != null)
		{
			target = this.targets[0].gameObject.transform;
		}
		else
		{
			targetGO = new GameObject();
			target = targetGO.transform;
			// Parenting comes before localPosition so the offset is measured from the waypoint.
			target.parent = this.transform;
			this.targets[0] = targetGO.AddComponent<FAiTrackWaypointTarget>();
			this.targets[0].type = FAiTrackWaypointTarget.TargetType.LowLeft;
				
			targetGO.name = "LowLeft";
		}
		
		pos.x = -(this.wantedSize.x/2f);
		pos.y = -(this.wantedSize.y/2f);
		
		target.localPosition = pos;

		
		if (this.targets[1] != null)
		{
			target = this.targets[1].gameObject.transform;
		}
		else
		{
			targetGO = new GameObject();
			target = targetGO.transform;
			target.parent = this.transform;
			this.targets[1] = targetGO.AddComponent<FAiTrackWaypointTarget>();
			this.targets[1].type = FAiTrackWaypointTarget.TargetType.LowCentral;
				
			targetGO.name = "LowCentral";
		}
		
		pos = Vector3.zero;
		
		pos.x = 0;
		pos.y = -(this.wantedSize.y/2f);
		
		target.localPosition = pos;
		
		
		if (this.targets[2] != null)
		{
			target = this.targets[2].gameObject.transform;
		}
		else
		{
			targetGO = new GameObject();
			target = targetGO.transform;
			target.parent = this.transform;
			this.targets[2] = targetGO.AddComponent<FAiTrackWaypointTarget>();
			this.targets[2].type = FAiTrackWaypointTarget.TargetType.LowRight;
				
			targetGO.name = "LowRight";
		}
		
		
		pos = Vector3.zero;
		
		pos.x = (this.wantedSize.x/2f);
		pos.y = -(this.wantedSize.y/2f);
		
		target.localPosition = pos;		
		
		pos = Vector3.zero;
		
		pos.x = -(this.wantedSize.x/2f);
		pos.y = 0;
		
		if (this.targets[3] != null)
		{
			target = this.targets[3].gameObject.transform;
		}
		else
		{
			targetGO = new GameObject();
			target = targetGO.transform;
			target.parent = this.transform;
			this.targets[3] = targetGO.AddComponent<FAiTrackWaypointTarget>();
			this.targets[3].type = FAiTrackWaypointTarget.TargetType.MidLeft;
				
			targetGO.name = "MidLeft";
		}
		
		target.localPosition = pos;
		
		pos = Vector3.zero;
		
		pos.x = 0;
		pos.y = 0;
		
		if (this.targets[4] != null)
		{
			target = this.targets[4].gameObject.transform;
		}
		else
		{
			targetGO = new GameObject();
			target = targetGO.transform;
			target.parent = this.transform;
			this.targets[4] = targetGO.AddComponent<FAiTrackWaypointTarget>();
			this.targets[4].type = FAiTrackWaypointTarget.TargetType.MidCentral;
				
			targetGO.name = "MidCentral";
		}

		target.localPosition = pos;
	
		pos = Vector3.zero;
		
		pos.x = (this.wantedSize.x/2f);
		pos.y = 0;
		
		if (this.targets[5] != null)
		{
			target = this.targets[5].gameObject.transform;
		}
		else
		{
			targetGO = new GameObject();
			target = targetGO.transform;
			target.parent = this.transform;
			this.targets[5] = targetGO.AddComponent<FAiTrackWaypointTarget>();
			this.targets[5].type = FAiTrackWaypointTarget.TargetType.MidRight;
				
			targetGO.name = "MidRight";
		}

		target.localPosition = pos;
		
		
		pos = Vector3.zero;
		
		pos.x = -(this.wantedSize.x/2f);
		pos.y = (this.wantedSize.y/2f);
		
		if (this.targets[6] != null)
		{
			target = this.targets[6].gameObject.transform;
		}
		else
		{
			targetGO = new GameObject();
			target = targetGO.transform;
			target.parent = this.transform;
			this.targets[6] = targetGO.AddComponent<FAiTrackWaypointTarget>();
			this.targets[6].type = FAiTrackWaypointTarget.TargetType.UpLeft;
				
			targetGO.name = "UpLeft";
		}
		
		target.localPosition = pos;
	
	
	
		pos = Vector3.zero;
		
		pos.x = 0;
		pos.y = (this.wantedSize.y/2f);
		
		if (this.targets[7] != null)
		{
			target = this.targets[7].gameObject.transform;
		}
		else
		{
			targetGO = new GameObject();
			target = targetGO.transform;
			target.parent = this.transform;
			this.targets[7] = targetGO.AddComponent<FAiTrackWaypointTarget>();
			this.targets[7].type = FAiTrackWaypointTarget.TargetType.UpCentral;
				
			targetGO.name = "UpCentral";
		}

		target.localPosition = pos;
		

		pos = Vector3.zero;
		
		pos.x = (this.wantedSize.x/2f);
		pos.y = (this.wantedSize.y/2f);
		
		if (this.targets[8] != null)
		{
			target = this.targets[8].gameObject.transform;
		}
		else
		{
			targetGO = new GameObject();
			target = targetGO.transform;
			target.parent = this.transform;
			this.targets[8] = targetGO.AddComponent<FAiTrackWaypointTarget>();
			this.targets[8].type = FAiTrackWaypointTarget.TargetType.UpRight;
				
			targetGO.name = "UpRight";
		}
		
		target.localPosition = pos;
						
	}

	public FAiTrackWaypointTarget GetBestTargetChecked()
	{
		// Tries the bestSide column as Mid, then Up, then Low, and reserves whichever is free at
		// Time.time. If all three are taken it reserves GetFirstFree's pick, which checks the
		// assigned flag rather than IsAvailable and falls back to MidCentral.
		switch (this.bestSide)
		{
			case TrackSideInfo.Center:
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.MidCentral))
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.MidCentral, true);
				}
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.UpCentral))
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.UpCentral, true);
				}
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.LowCentral))
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.LowCentral, true);
				}
				return GetTarget(GetFirstFree(), true);
			
			case TrackSideInfo.Left:
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.MidLeft))
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.MidLeft, true);
				}
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.UpLeft))
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.UpLeft, true);
				}
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.LowLeft))
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.LowLeft, true);
				}
				return GetTarget(GetFirstFree(), true);
			
			case TrackSideInfo.Right:
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.MidRight))
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.MidRight, true);
				}
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.UpRight))
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.UpRight, true);
				}
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.LowRight))
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.LowRight, true);
				}
				// In the Right column the fallback is reserved, as in Left
				// and Center.
				return GetTarget(GetFirstFree(), true);
		}
		
		// Reached only when bestSide is None.
		return null;
	}
	
	//If check is true, it will return the first free in the line, in other case will return the first free it finds.
	public FAiTrackWaypointTarget GetTargetForSideChecked(TrackSideInfo wantedSide, bool check = true)
	{
		// With check true this works like GetBestTargetChecked for the given column and reserves
		// the result. With check false nothing is reserved and availability barely matters: Left
		// and Right return their Mid target outright, and Center and None return MidCentral if
		// free, else UpCentral.
		switch (wantedSide)
		{
			case TrackSideInfo.Center:
				if (TargetIsFree (FAiTrackWaypointTarget.TargetType.MidCentral)) 
				{
					return GetTarget (FAiTrackWaypointTarget.TargetType.MidCentral, check);
				}
				if (TargetIsFree (FAiTrackWaypointTarget.TargetType.UpCentral) || !check) 
				{
					return GetTarget (FAiTrackWaypointTarget.TargetType.UpCentral, check);
				}
				if (TargetIsFree (FAiTrackWaypointTarget.TargetType.LowCentral) || !check) 
				{
					return GetTarget (FAiTrackWaypointTarget.TargetType.LowCentral, check);
				}
				// Only reachable with check true; the fallback always reserves.
				return GetTarget (GetFirstFree (), true);
			
			case TrackSideInfo.Left:
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.MidLeft) || !check)
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.MidLeft, check);
				}
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.UpLeft) || !check)
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.UpLeft, check);
				}
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.LowLeft) || !check)
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.LowLeft, check);
				}
				return GetTarget(GetFirstFree(), true);
			
			case TrackSideInfo.Right:
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.MidRight) || !check)
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.MidRight, check);
				}
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.UpRight) || !check)
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.UpRight, check);
				}
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.LowRight) || !check)
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.LowRight, check);
				}
				return GetTarget(GetFirstFree(), true);
			
			// None searches the centre column like Center.
			case TrackSideInfo.None:
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.MidCentral))
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.MidCentral, check);
				}
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.UpCentral) || !check)
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.UpCentral, check);
				}
				if (TargetIsFree(FAiTrackWaypointTarget.TargetType.LowCentral) || !check)
				{
					return GetTarget(FAiTrackWaypointTarget.TargetType.LowCentral, check);
				}
				return GetTarget(GetFirstFree(), true);
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns the Mid-row target of bestSide with no free check and no reservation; None gives
	/// null. TrackLength measures with it.
	/// </summary>
	public FAiTrackWaypointTarget GetBestTarget()
	{
		switch (this.bestSide)
		{
			case TrackSideInfo.Center:
				return GetTarget(FAiTrackWaypointTarget.TargetType.MidCentral);
			
			case TrackSideInfo.Left:
				return GetTarget(FAiTrackWaypointTarget.TargetType.MidLeft);
			
			case TrackSideInfo.Right:
				return GetTarget(FAiTrackWaypointTarget.TargetType.MidRight);
		}
		
		return null;
	}
	
	public FAiTrackWaypointTarget GetClosest(Vector3 position)
	{
		float dist = 0;
		FAiTrackWaypointTarget wp = null;
		// Squared distances are compared, so a target over about 316 units away (316² ≈ 100000) is
		// never chosen; if all are that far the result is null.
		float closest = 100000f;
		
		for (int i = 0; i < targets.Length; i ++)
		{
			// Every slot must be filled, or this throws.
			dist = (targets[i].transform.position - position).sqrMagnitude;
	
			if (dist < closest)
			{ 
				closest = dist;
				wp = targets[i];
			}
		}
		
		return wp;
	}
	
	public FAiTrackWaypointTarget GetBestForPosition(FAiTrackWaypointTarget.TargetType lastSide)
	{
		// Passes no vehicle position, so the line-of-sight step is skipped.
		return GetBestForPosition(lastSide, this.bestSide); 
	}
	
	public FAiTrackWaypointTarget GetBestForPosition(FAiTrackWaypointTarget.TargetType lastSide, TrackSideInfo wantedSide, TrackSideInfo nextCkSide = TrackSideInfo.None, TrackSideInfo prevWantedSide = TrackSideInfo.None)
	{
		// Vector3.zero turns the line test off, and so does a vehicle standing exactly at the
		// world origin.
		return GetBestForPosition(lastSide, wantedSide, Vector3.zero, nextCkSide, prevWantedSide); 
	}
	
	public FAiTrackWaypointTarget GetBestForPosition(FAiTrackWaypointTarget.TargetType lastSide, TrackSideInfo wantedSide, Vector3 vehiclePosition, TrackSideInfo nextWaypointSide = TrackSideInfo.None, TrackSideInfo prevWantedSide = TrackSideInfo.None)
	{
		// First choice, the fastest line for this checkpoint, we assume of course the vehicle goes there and center checkpoing is main target.
		// Second choice, the fastest line to the wanted area for next checkpoint if the player goes there
		// Third choice, the closest free target in the checkpoint in the side line prioritizing since center, then same side then opposite side
	
		//If there is no previous setting or the previous is ot correct, set it as the correct 
		if (nextWaypointSide == TrackSideInfo.None)
		{
			// nextWaypoint must be set here; its own bestSide becomes the side the line test aims
			// at.
			nextWpBest = nextWaypoint.bestSide;
		}
		else
		{
			nextWpBest = nextWaypointSide;
		}
		
		// If there is a previous waypoint wanted path and the last target lies on that side, return the target for the wanted side
		bool needToCorrect = false;
		// A correction is needed when the last target's column matches prevWantedSide. For
		// example, lastSide UpLeft with prevWantedSide Left returns a reserved target from
		// wantedSide's column.
		if (prevWantedSide != TrackSideInfo.None)
		{
			needToCorrect = false;
			switch (lastSide)
			{
				case FAiTrackWaypointTarget.TargetType.LowLeft:
					if (prevWantedSide == TrackSideInfo.Left)
					{
						needToCorrect = true;
					}
				break;
				
				case FAiTrackWaypointTarget.TargetType.MidLeft:
					if (prevWantedSide == TrackSideInfo.Left)
					{
						needToCorrect = true;
					}
				break;
				
				case FAiTrackWaypointTarget.TargetType.UpLeft:
					if (prevWantedSide == TrackSideInfo.Left)
					{
						needToCorrect = true;
					}		
				break;
				
				case FAiTrackWaypointTarget.TargetType.LowRight:
					if (prevWantedSide == TrackSideInfo.Right)
					{
						needToCorrect = true;
					}				
				break;
		
				case FAiTrackWaypointTarget.TargetType.MidRight:
					if (prevWantedSide == TrackSideInfo.Right)
					{
						needToCorrect = true;
					}	
				break;
	
				case FAiTrackWaypointTarget.TargetType.UpRight:
					if (prevWantedSide == TrackSideInfo.Right)
					{
						needToCorrect = true;
					}	
				break;
				
				case FAiTrackWaypointTarget.TargetType.LowCentral:
					if (prevWantedSide == TrackSideInfo.Center)
					{
						needToCorrect = true;
					}
				break;
				
				case FAiTrackWaypointTarget.TargetType.MidCentral:
					if (prevWantedSide == TrackSideInfo.Center)
					{
						needToCorrect = true;
					}
				break;
				
				case FAiTrackWaypointTarget.TargetType.UpCentral:
					if (prevWantedSide == TrackSideInfo.Center)
					{
						needToCorrect = true;
					}	
				break;
			}
		}

		if (needToCorrect)
		{             
			return GetTargetForSideChecked(wantedSide, true);   
		}
		
		lineCheck = false;
		// If we have need of check of position vs vehicle
		if (vehiclePosition != Vector3.zero)
		{
			// Easiest to tell if we are at the right of the wanted next waypoint target, we do not need if theres no next waypoint wanted target to go
			if (!Physics.Linecast(vehiclePosition, this.nextWaypoint.GetTargetForSideChecked(nextWpBest,false).transform.position, (int)rayMask))
			{
				lineCheck = true;
			}
		}
				
		// If the line check to check the next better has the trigger locked and next waypoint is not None
		if (lineCheck && nextWaypointSide != TrackSideInfo.None)
		{
			return GetTargetForSideChecked(nextWaypointSide, true);
		}
		
		// Center and the same-or-centre cases below use GetBestTargetChecked, which follows
		// this.bestSide rather than wantedSide. Coming from the opposite column sends the choice
		// to the centre column instead. wantedSide None, or a lastSide not listed, falls through
		// to null.
		switch (wantedSide)
		{					
			case TrackSideInfo.Center:
				// This one chooses the first free in the current side or the center if there are no free cheking last position
				return GetBestTargetChecked();			
	
			case TrackSideInfo.Left:
				
				switch (lastSide)
				{
					case FAiTrackWaypointTarget.TargetType.LowLeft:
						return GetBestTargetChecked();
					
					case FAiTrackWaypointTarget.TargetType.MidLeft:
						return GetBestTargetChecked();
					
					case FAiTrackWaypointTarget.TargetType.UpLeft:
						return GetBestTargetChecked();
					
					case FAiTrackWaypointTarget.TargetType.MidCentral:
						return GetBestTargetChecked();
					
					case FAiTrackWaypointTarget.TargetType.LowCentral:
						return GetBestTargetChecked();
					
					case FAiTrackWaypointTarget.TargetType.UpCentral:
						return GetBestTargetChecked();
					
					case FAiTrackWaypointTarget.TargetType.MidRight:
						return GetTargetForSideChecked(TrackSideInfo.Center);
					
					case FAiTrackWaypointTarget.TargetType.UpRight:
						return GetTargetForSideChecked(TrackSideInfo.Center);
					
					case FAiTrackWaypointTarget.TargetType.LowRight:
						return GetTargetForSideChecked(TrackSideInfo.Center);
				}				
			break;
		
			case TrackSideInfo.Right:		
				
				switch (lastSide)
				{
					case FAiTrackWaypointTarget.TargetType.LowRight:
						return GetBestTargetChecked();
					
					case FAiTrackWaypointTarget.TargetType.MidRight:
						return GetBestTargetChecked();
					
					case FAiTrackWaypointTarget.TargetType.UpRight:
						return GetBestTargetChecked();
					
					case FAiTrackWaypointTarget.TargetType.MidCentral:
						return GetBestTargetChecked();
					
					case FAiTrackWaypointTarget.TargetType.LowCentral:
						return GetBestTargetChecked();
					
					case FAiTrackWaypointTarget.TargetType.UpCentral:
						return GetBestTargetChecked();
					
					case FAiTrackWaypointTarget.TargetType.MidLeft:
						return GetTargetForSideChecked(TrackSideInfo.Center);
					
					case FAiTrackWaypointTarget.TargetType.UpLeft:
						return GetTargetForSideChecked(TrackSideInfo.Center);
					
					case FAiTrackWaypointTarget.TargetType.LowLeft:
						return GetTargetForSideChecked(TrackSideInfo.Center);
				}	
			break;
		}
		
		return null;
	}
	
    public FAiTrackWaypointTarget.TargetType GetFirstFree()
	{
		// Scans in index order, so LowLeft wins over every other free slot. With all nine
		// assigned, MidCentral is returned even though it is taken.
		for (int i = 0; i < targets.Length; i ++)
		{
			if (!targets[i].assigned)
			{
				return targets[i].type;
			}
		}
		return FAiTrackWaypointTarget.TargetType.MidCentral;
	}
	
	public bool TargetIsFree(FAiTrackWaypointTarget.TargetType type)
	{
		// Uses the same type-to-index map as GetTarget and SetTargetPositions, judged at the
		// current Time.time; an unlisted type reads as not free.
		switch (type)
		{
			case FAiTrackWaypointTarget.TargetType.LowLeft:
				return targets[0].IsAvailable(Time.time);
			case FAiTrackWaypointTarget.TargetType.LowCentral:
				return targets[1].IsAvailable(Time.time);
			case FAiTrackWaypointTarget.TargetType.LowRight:
				return targets[2].IsAvailable(Time.time);
			case FAiTrackWaypointTarget.TargetType.MidLeft:
				return targets[3].IsAvailable(Time.time);
			case FAiTrackWaypointTarget.TargetType.MidCentral:
				return targets[4].IsAvailable(Time.time);
			case FAiTrackWaypointTarget.TargetType.MidRight:
				return targets[5].IsAvailable(Time.time);
			case FAiTrackWaypointTarget.TargetType.UpLeft:
				return targets[6].IsAvailable(Time.time);
			case FAiTrackWaypointTarget.TargetType.UpCentral:
				return targets[7].IsAvailable(Time.time);
			case FAiTrackWaypointTarget.TargetType.UpRight:
				return targets[8].IsAvailable(Time.time);
		}
		
		return false;
	}
	
	public FAiTrackWaypointTarget GetTarget(FAiTrackWaypointTarget.TargetType type, bool assign = false)
	{
		// -1 marks a type outside the nine grid cells, which yields null.
		int target = -1;
		switch (type)
		{
			case FAiTrackWaypointTarget.TargetType.LowLeft:
				target = 0;
			break;
			case FAiTrackWaypointTarget.TargetType.LowCentral:
				target = 1;
			break;
			case FAiTrackWaypointTarget.TargetType.LowRight:
				target = 2;
			break;
			case FAiTrackWaypointTarget.TargetType.MidLeft:
				target = 3;
			break;
			case FAiTrackWaypointTarget.TargetType.MidCentral:
				target = 4;
			break;
			case FAiTrackWaypointTarget.TargetType.MidRight:
				target = 5;
			break;
			case FAiTrackWaypointTarget.TargetType.UpLeft:
				target = 6;
			break;
			case FAiTrackWaypointTarget.TargetType.UpCentral:
				target = 7;
			break;
			case FAiTrackWaypointTarget.TargetType.UpRight:
				target = 8;
			break;
		}
		
		if (target != -1)
		{
			if (assign)
			{
				// Reservation is stamped with Time.time, which TargetIsFree later hands to
				// IsAvailable.
				targets[target].Assign(Time.time);
			}
			return targets[target];
		}
		
		return null;
	}
}
