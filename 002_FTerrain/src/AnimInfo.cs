using UnityEngine;

/// <summary>
/// A struct: changing a field of a copy leaves the stored original unchanged, so write it back.
/// </summary>
public struct AnimInfo
{
	public float currentNormalizedTime;
	public float previousNormalizedTime;

	//Blending this clip
	public float currentWeight;
	//How much this clip is contributing to final result
	public float contributingWeight;

	public Vector3 currentPosition;
	public Vector3 previousPosition;

	public Vector3 startPosition;
	public Vector3 endPosition;

	public Vector3 currentAxis;
	public Vector3 previousAxis;

	public Vector3 startAxis;
	public Vector3 endAxis;
	
	public Quaternion totalRotation;
}
