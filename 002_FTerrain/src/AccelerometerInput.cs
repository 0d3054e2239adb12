/*
 * Three enums name accelerometer modes: a main target, plus roles for the X and Y axes.
 */
using UnityEngine;

public enum AccelMainMode {
	None, Controls, Camera
}

public enum AccelModeX {
	Yaw, Bank
}

public enum AccelModeY {
	Pitch, Other, Throttle
}
