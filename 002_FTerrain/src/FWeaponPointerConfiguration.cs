/*
 * Serializable bundle of prefabs, a layer mask, size limits, direction vectors and a range for
 * configuring a weapon's aiming pointer. It holds data only and has no behaviour.
 */
using UnityEngine;
using System;

[Serializable]
public class FWeaponPointerConfiguration {
	public GameObject pointerPrefab;
	public GameObject lockedPointerPrefab;
	public GameObject generalTargetPrefab;
	public GameObject shootPositionPrefab;
	public Transform pointerStart;
	public LayerMask pointerLM;

	public Vector3 pointerMaxSize;
	public Vector3 pointerMinSize;

	public Vector3 rotVector = new Vector3(0,0,1);
	public Vector3 worldDirection = new Vector3(0,1,0);
	public float pointerRange;

	public bool useWorldDirection = false;
}
