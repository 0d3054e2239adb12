using System;

/// <summary>
/// A scenario door a game mode opens (FGameMode.doorsToOpen, FScenarioDoorController); with
/// unlockOnSuccess the door is saved as unlocked when the mode is completed.
/// </summary>
[Serializable]
public class FGameModeDoorInfo
{
	public string name;
	public bool unlockOnSuccess;
}
