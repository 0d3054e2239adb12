/*
 * Plain serializable data classes with no logic: aim-mode entries listing camera types, and
 * per-target camera settings such as distance, height and layer masks.
 */
using UnityEngine;
using System;
/// <summary>
/// Serializable lets Unity save these fields and show them nested in the Inspector.
/// </summary>
[Serializable]
public class FAimModeInfo
{
	public FAimModeCameraInfo[] cameraInfos;
}
[Serializable]
public class FAimModeCameraInfo
{
	public FCameraType cameraType; // the camera type
}

[Serializable]
public class FCameraTargetInfo
{
	public FCameraType type;
	public bool disabled;
	public Transform targetTransform;
	public Rigidbody targetRigidbody;
	public float distance;
	public float height;
	public bool applyLayerMask;
	public string layerMaskName;
	public bool applyCustomLayerMask;
	public LayerMask wantedLayerMask;
	public float aiDistance;
}
