/*
 * Stores a named track's waypoints and looks one up by index, allowing one lap of wraparound and
 * returning null otherwise.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FAiTrackInfo : MonoBehaviour {

    public string trackName;
    public FAiTrackWaypointInfo[] waypoints;
    
    public FAiTrackWaypointInfo GetInfo(int id)
    {
        // Wraps only once: with 5 waypoints, id 7 becomes 2, but 11 becomes 6 and returns null, as
        // do negative ids.
        if (id >= waypoints.Length)
        {
            id -= waypoints.Length;
        }
        if (id >= 0 && id < waypoints.Length && waypoints[id] != null)
        {
            return waypoints[id];
        }
        return null;
    }
}
