/*
 * Plain serializable data. One class holds stabilization values; the other holds an allow flag for
 * each related feature: auto hover, easy hover, input sensitivity, inertia, rotation and servo
 * mode.
 */
using UnityEngine;
using System;

[Serializable]
public class FVehicleStabilizationSettings {

	public bool autoHover;
	public float easyThrottle;
	public float generalInputSens;
	public float inertiaStabilization;
	public int servoStabiliazionType;
	public float rotationStabilization;
}

[Serializable]
public class FVehicleStabilizationLimits
{
	public bool allowAutoHover;
	public bool allowEasyHover;
	public bool allowInputSens;
	public bool allowInertiaStabilization;
	public bool allowRotationStabilization;
	public bool allowServoStabMode;
}
