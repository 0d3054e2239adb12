/*
 * Plain data records: a per-layer view distance Unity can serialize, and the inputs for one
 * steering step toward a target.
 */
using System;
using UnityEngine;

[Serializable]
public struct FLayerViewSetting {
	public string name;
	public int viewDistance;
}

public struct FSteeringInput {
	public Transform mover;
	public Vector3 moverVelocity;
	public Vector3 targetPosition;
	public Vector3 targetVelocity;
	public Quaternion targetRotation;
	public float targetRadius;
	public float slowRadius;
	public float timeToTarget;
	public float maxAcceleration;
	public float maxSpeed;
	public float maxAngularAcceleration;
}
