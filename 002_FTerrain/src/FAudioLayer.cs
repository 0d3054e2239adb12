/*
 * Enum of audio layers; values follow declaration order, from GUI 0 to ServoMotors 9.
 */
using UnityEngine;

public enum FAudioLayer {
	GUI, 
	Effects, 
	Engines, 
	Ambiental, 
	Wind, 
	Music,
	DirectWind,
	Voip,
	AiEngines,
	ServoMotors
}
