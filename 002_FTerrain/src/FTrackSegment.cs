using UnityEngine;

/// <summary>
/// A stretch of an AI race track (FRaceTrack.segments) holding its waypoints in driving order.
/// FRaceTrack links the segments into a loop (Setup), numbers the waypoints across them
/// (SetWaypointsId) and has each segment link and set up its waypoints.
/// </summary>
public class FTrackSegment : MonoBehaviour
{
	public enum SegmentType
	{
		Straight,
		Curve,
	}

	public SegmentType type;

	public FAiTrackWaypoint[] waypoints;

	public FRaceTrack raceTrack;
	public FTrackSegment nextSegment;
	public FTrackSegment prevSegment;

	public void Setup(FRaceTrack track, FTrackSegment next, FTrackSegment prev)
	{
		raceTrack = track;
		nextSegment = next;
		prevSegment = prev;
	}

	/// <summary>
	/// Numbers the waypoints on from current (the last id given) and returns the last id given here.
	/// </summary>
	public int SetWaypointsId(int current)
	{
		if(waypoints != null)
		{
			for(int i = 0; i < waypoints.Length; i++)
			{
				current++;
				waypoints[i].inTrackId = current;
			}
		}
		return current;
	}

	/// <summary>
	/// Links each waypoint to the one before and after it, across the neighbouring segments.
	/// </summary>
	public void SetupWaypoints()
	{
		if(waypoints == null)
			return;

		for(int i = 0; i < waypoints.Length; i++)
		{
			FAiTrackWaypoint wp = waypoints[i];
			wp.raceTrack = raceTrack;
			wp.segment = this;

			wp.prevWaypoint = i > 0 ? waypoints[i - 1] : (prevSegment != null ? prevSegment.LastWaypoint() : null);
			wp.nextWaypoint = i < waypoints.Length - 1 ? waypoints[i + 1] : (nextSegment != null ? nextSegment.FirstWaypoint() : null);

			wp.SetMainInputModToAllTargets();
		}
	}

	FAiTrackWaypoint FirstWaypoint()
	{
		return waypoints != null && waypoints.Length > 0 ? waypoints[0] : null;
	}

	FAiTrackWaypoint LastWaypoint()
	{
		return waypoints != null && waypoints.Length > 0 ? waypoints[waypoints.Length - 1] : null;
	}

	/// <summary>
	/// Places the nine lane targets of every waypoint (made when missing).
	/// </summary>
	public void SetWaypointsTargetsPos()
	{
		if(waypoints == null)
			return;

		for(int i = 0; i < waypoints.Length; i++)
		{
			FAiTrackWaypoint wp = waypoints[i];

			// SetTargetPositions needs nine slots; existing targets keep their place.
			if(wp.targets == null || wp.targets.Length < 9)
			{
				FAiTrackWaypointTarget[] tg = new FAiTrackWaypointTarget[9];
				if(wp.targets != null)
					System.Array.Copy(wp.targets, tg, wp.targets.Length);
				wp.targets = tg;
			}

			wp.SetTargetPositions();
		}
	}

	/// <summary>
	/// Gives every waypoint its trigger box and the trigger that tells a car its next waypoint.
	/// </summary>
	public void SetupTriggers()
	{
		if(waypoints == null)
			return;

		for(int i = 0; i < waypoints.Length; i++)
		{
			waypoints[i].ColliderSetup();
			waypoints[i].SetupTrigger();
		}
	}

	public void ClearTriggers()
	{
		if(waypoints == null)
			return;

		for(int i = 0; i < waypoints.Length; i++)
		{
			waypoints[i].ClearTriggers();
			waypoints[i].ClearCollider();
			waypoints[i].trigger = null;
		}
	}

	/// <summary>
	/// Reverses the waypoints for driving the track the other way: the order, each waypoint's best
	/// side, and its facing (turned round, or back to the recorded facing when already turned).
	/// </summary>
	public void InvertWaypointOrder()
	{
		if(waypoints == null)
			return;

		System.Array.Reverse(waypoints);

		for(int i = 0; i < waypoints.Length; i++)
		{
			FAiTrackWaypoint wp = waypoints[i];
			wp.InvertOrder();

			if(wp.flipped)
			{
				wp.RestoreRotation();
			}
			else
			{
				wp.RecordRot();
				wp.FlipRotation();
			}
		}
	}
}
