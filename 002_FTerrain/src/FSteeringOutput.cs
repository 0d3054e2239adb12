/*
 * Steering result pair: linear acceleration vector and angular target rotation.
 */
using UnityEngine;

public struct FSteeringOutput {
	public Vector3 linear;
	public Quaternion angular;
	
	static public FSteeringOutput NoOutput {
		get {
			return new FSteeringOutput();
		}
	}
}
