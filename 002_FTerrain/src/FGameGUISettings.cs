/*
 * Serializable bundle of in-game GUI options that Unity can store and edit inside another
 * component.
 */
using UnityEngine;

[System.Serializable]
public class FGameGUISettings 
{
	public string name;
	public TopBarTimers timerType;
	public bool navArrow;
	public bool targetsDisplay;
	public bool hasMap;
	public FGUIIngameSetupPanel_config inGameSetupPanel_config;
	public bool hasCoinDisplay;
	public bool racerTopBar = true;
}
