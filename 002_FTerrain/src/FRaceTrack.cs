/*
 * Holds a track's ordered segments and exposes the live track through a static field.
 * SetupSegments links each segment to its neighbours in a closed loop, then SetWaypointIds,
 * SetupWaypoints, SetWaypointsTargetsPos and the trigger calls fan out to every segment.
 * GatherTotalWaypoints flattens all segment waypoints into totalWaypoints, which the lookup
 * methods and TrackLength read. InvertTrack reverses the segments and reruns linking, ids and
 * waypoint setup, but leaves totalWaypoints in its old order until it is gathered again.
 */
using UnityEngine;
using System.Collections.Generic;

public class FRaceTrack : MonoBehaviour {
	
    /// <summary>
    /// Set in Awake and cleared on destroy only if it still points here, so destroying an older
    /// track does not wipe a newer one.
    /// </summary>
    static public FRaceTrack actualtrack;
    public FTrackSegment[] segments;
    public bool inverted;
    
    public int totalWaypointsNumber;
    
    public FAiTrackWaypointTarget.TargetType wantedTrackPath;
	public List<FAiTrackWaypoint> totalWaypoints;
    
	public float trackLength;

	public bool drawBest;
	public bool drawAll;
	public bool drawPath;
    
    // Use this for initialization
    public void Awake () 
    {
      	actualtrack = this;
    }
    
    public void OnDestroy()
    {
        if (actualtrack == this)
        {
            actualtrack = null;
        }
    }
	
    public void SetupSegments()
    {
        // Needs at least two segments. With three: 0 links next 1, prev 2; 1 links next 2, prev 0;
        // 2 links next 0, prev 1.
        for (int i = 0; i < segments.Length - 1; i ++)
        {
            FTrackSegment prev;
            if (i == 0)
            {
                prev = segments[segments.Length-1];    
            }
            else
            {
                prev = segments[i-1];
            }
            segments[i].Setup(this, segments[i+1], prev);
        }

        segments[ segments.Length-1].Setup(this, segments[0], segments[segments.Length-2]);   
    }
    
    public void RenameSegments()
    {
		if (segments != null)
		{
			for (int i = 0; i < this.segments.Length; i ++)
			{
				// Names come out like "3_" plus the segment's type name.
				this.segments[i].gameObject.name = string.Empty + i + "_" + this.segments[i].type.ToString();
			}
		}
    }
	
	public void SetWaypointIds()
	{
		// Each segment takes the running id and returns the updated one, so numbering continues
		// across segments from -1.
		int current = -1;
		for (int i = 0; i < this.segments.Length; i ++)
		{
			current = this.segments[i].SetWaypointsId(current);
			
		}
		this.totalWaypointsNumber = current;
	}
	
	public float TrackLength()
	{
		trackLength = 0;

		if (this.totalWaypoints != null)
		{
			for (int i = 0; i < this.totalWaypoints.Count; i ++)
			{
				// Waypoints with bestSide None add nothing; nextWaypoint must be set, including on
				// the last waypoint.
				if ((this.totalWaypoints[i].GetBestTarget()) != null 
					&& this.totalWaypoints[i].nextWaypoint.GetBestTarget() != null)
				{
					trackLength += Vector3.Distance(this.totalWaypoints[i].GetBestTarget().transform.position, this.totalWaypoints[i].nextWaypoint.GetBestTarget().transform.position);
				}
			}
		}
		
		return trackLength;
	}
	
	public void SetupWaypoints()
	{
		for (int i = 0; i < this.segments.Length; i ++)
		{
			this.segments[i].SetupWaypoints();
		}
	}
	
	public void SetWaypointsTargetsPos()
	{
		for (int i = 0; i < this.segments.Length; i ++)
		{
			this.segments[i].SetWaypointsTargetsPos();
		}
	}
	
	public void SetupTriggers()
	{
		for (int i = 0; i < this.segments.Length; i ++)
		{
			this.segments[i].SetupTriggers();
		}
	}
	
	public void ClearTriggers()
	{
		for (int i = 0; i < this.segments.Length; i ++)
		{
			this.segments[i].ClearTriggers();
		}
	}

	public void GatherTotalWaypoints()
	{
		// Rebuilt from scratch in segment order, then each segment's waypoint order.
		this.totalWaypoints = new List<FAiTrackWaypoint>();
		for (int i = 0; i < this.segments.Length; i ++)
		{
			for (int j = 0; j < this.segments[i].waypoints.Length; j ++)
			{
				this.totalWaypoints.Add(this.segments[i].waypoints[j]);
			}
		}
	}
	
	public void InvertTrack()
	{
		this.inverted = !this.inverted;
		
		FTrackSegment[] newSegments = new FTrackSegment[this.segments.Length];
		for (int i = 0; i < this.segments.Length; i ++)
		{
			this.segments[i].InvertWaypointOrder();
			
			// Segment i moves to the mirrored slot after its own waypoints are reversed.
			newSegments[this.segments.Length - 1 - i] = this.segments[i];
		}
		
		this.segments = newSegments;
		this.inverted = true;
		this.SetupSegments();
		this.SetWaypointIds();
		this.SetupWaypoints();
	}
	
	public void ResetTrack()
	{
		this.segments = null;
		if (this.totalWaypoints != null)
		{
			this.totalWaypoints.Clear();
		}
		this.totalWaypointsNumber = 0;
	}
	
	public FAiTrackWaypoint GetWaypoint(int wpId)
	{
		// Wraps only once: with 10 waypoints, id 12 gives 2 but id 25 gives 15 and then null.
		if (wpId >= this.totalWaypoints.Count)
		{
			wpId -= this.totalWaypoints.Count;
		}
		
		if (wpId < this.totalWaypoints.Count)
		{
			return this.totalWaypoints[wpId];
		}
		
		return null;
	}
	
	public FAiTrackWaypoint GetNextWaypoint(int wpId)
	{
		int wpWp = wpId + 1;
		// The last id wraps to waypoint 0.
		if (wpWp >= this.totalWaypoints.Count)
		{
			wpWp = 0;
		}
		return this.totalWaypoints[wpWp];
	}
	
	public FAiTrackWaypoint GetFirstWaypoint()
	{
		// Index used as is, with no wrapping.
		return this.totalWaypoints[firstCheckpointId];
	}

	public int firstCheckpointId;
	
	public void HandlePathDraw()
	{
	}
}
