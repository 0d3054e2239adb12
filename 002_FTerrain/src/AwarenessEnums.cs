/*
 * Two enums name the sensor kinds (audio, vision) and the kinds of awareness target.
 */
using UnityEngine;

[System.Serializable]
public enum AwarenessSensorType {
	Audio,
	Vision
}

public enum AwarenessTargetType {
	Object,
	Player,
	Enemy,
	InteractiveObject,
	Resource
}
