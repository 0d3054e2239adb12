/*
 * Two enums name camera modes and the kinds of target a camera can have.
 */
using UnityEngine;

public enum FCameraType {
	Follow,	         
	Inside,			
	Fixed, 			
	Ai,				
	ScenarioCamera	
}

public enum FCameraTargetType
{
	Vehicle,
	Human,
	SomethingElse,
	Player
}
