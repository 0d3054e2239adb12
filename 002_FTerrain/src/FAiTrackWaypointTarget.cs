/*
 * Time-based claim on a waypoint slot: Assign succeeds only after the previous lock expires, then
 * locks the slot for assignLockTime seconds, while IsAvailable checks without claiming.
 */
using UnityEngine;

public class FAiTrackWaypointTarget : MonoBehaviour
{
	public TargetType type;
	public Transform thisTransform;
	public enum TargetType
	{
		MidLeft = 0,
		MidCentral = 1,
		MidRight = 2,
		LowLeft = 3,
		LowCentral = 4,
		LowRight = 5,
		UpLeft = 6,
		UpCentral = 7,
		UpRight = 8
	}
	private float lastAssignTime;
	private float unlockTime;
	public bool assigned;
	public FAiTrackWaypoint waypoint;
	public Vector3 inputDominance = Vector3.one;
	public float assignLockTime = 0.5f;
	public float zxModifier;

	public bool IsAvailable(float time)
	{
		if(time < unlockTime) return false;
		return true;
	}

	public bool Assign(float time)
	{
		if(time < unlockTime)return false;
		// With the default 0.5, Assign(10) makes any call before 10.5 fail.
		unlockTime = time + assignLockTime;
		return true;
	}

	public void Awake()
	{
		thisTransform = transform;
	}
}
