using UnityEngine;

/// <summary>
/// Receives the achievement that was set up and its ID.
/// </summary>
public delegate void FAchievementBaseSetupDelegate (FAchievementBase achievement,int ID);
/// <summary>
/// Receives the completed achievement, its ID and the value reached.
/// </summary>
public delegate void FAchievementBaseCompletitionDelegate (FAchievementBase achievement, int ID, int value);

/// <summary>
/// An achievement a game mode can award (FGameMode_rcp.achievement, the coin rodeo and formation
/// achievements): Setup reads whether the player already has it, Complete awards it through
/// FAchievement, once.
/// </summary>
public class FAchievementBase : MonoBehaviour
{
	public string achievementID;
	public int ID;
	public int targetValue = 1;
	public int value;
	public bool completed;

	FAchievementBaseSetupDelegate onSetup;
	FAchievementBaseCompletitionDelegate onCompletition;

	public virtual void Setup(FAchievementBaseSetupDelegate setupDelegate = null, FAchievementBaseCompletitionDelegate completitionDelegate = null)
	{
		if(setupDelegate != null) onSetup = setupDelegate;
		if(completitionDelegate != null) onCompletition = completitionDelegate;

		FAchievementInfo info = FAchievement.instance != null ? FAchievement.instance.GetAchievement(achievementID) : null;
		completed = info != null && info.completed;
		value = completed ? targetValue : 0;

		if(onSetup != null)
			onSetup(this, ID);
	}

	/// <summary>
	/// showMessage also tells the player in the game console.
	/// </summary>
	public virtual void Complete(bool showMessage = false)
	{
		if(completed)
			return;

		completed = true;
		value = targetValue;

		if(FAchievement.instance != null)
			FAchievement.instance.ReportProgress(achievementID, targetValue, targetValue);
		else
			Debug.LogWarning("FAchievementBase Complete " + achievementID + ": no FAchievement to report to");

		if(showMessage)
		{
			FAchievementInfo info = FAchievement.instance != null ? FAchievement.instance.GetAchievement(achievementID) : null;
			FConsole.LogGameMode("Achievement unlocked : " + (info != null ? info.name : achievementID));
		}

		if(onCompletition != null)
			onCompletition(this, ID, value);
	}
}
