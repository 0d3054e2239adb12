using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The game's achievements (FAchievement.instance, one per game, kept with the persistent managers).
/// Progress reported by the game modes' FAchievementBase is stored on the current account as
/// "actual/total" (FAccountBase.SubmitAchievement) and sent to the social platform as a percentage;
/// the progress is read back from the account when its data loads. A completed achievement shows
/// the persistent GUI's pop-up.
/// </summary>
public class FAchievement : MonoBehaviour
{
	public static FAchievement instance;

	public static Action onAchievementDataLoaded;
	public static Action<FAchievementInfo, int, int> onAchievementProgressUpdate;

	public List<FAchievementInfo> achievements;

	bool eventsRegistered;

	public void Awake()
	{
		instance = this;

		if(!eventsRegistered)
		{
			FAccountsManager.onAccountDataLoaded += LoadProgress;
			eventsRegistered = true;
		}
	}

	public void OnDestroy()
	{
		if(eventsRegistered)
		{
			FAccountsManager.onAccountDataLoaded -= LoadProgress;
			eventsRegistered = false;
		}

		if(instance == this)
			instance = null;
	}

	public FAchievementInfo GetAchievement(string achievementID)
	{
		if(achievements != null)
		{
			for(int i = 0; i < achievements.Count; i++)
			{
				if(achievements[i] != null && achievements[i].achievementID == achievementID)
					return achievements[i];
			}
		}
		return null;
	}

	static FAccountBase CurrentAccount
	{
		get
		{
			return FAccountsManager.sharedManager != null ? FAccountsManager.sharedManager.CurrentAccount : null;
		}
	}

	/// <summary>
	/// Reads every achievement's progress from the current account.
	/// </summary>
	public void LoadProgress()
	{
		FAccountBase account = CurrentAccount;

		if(account != null && achievements != null)
		{
			for(int i = 0; i < achievements.Count; i++)
			{
				FAchievementInfo info = achievements[i];
				if(info == null || string.IsNullOrEmpty(info.achievementID))
					continue;

				info.actual = 0;
				info.total = 0;

				string st = account.GetAchievementStatus(info.achievementID, string.Empty);
				string[] parts = string.IsNullOrEmpty(st) ? null : st.Split('/');

				if(parts != null && parts.Length == 2)
				{
					int.TryParse(parts[0], out info.actual);
					int.TryParse(parts[1], out info.total);
				}
			}
		}

		if(onAchievementDataLoaded != null)
			onAchievementDataLoaded();
	}

	/// <summary>
	/// Records the progress of an achievement and submits it; progress never goes back, and a
	/// completed or disabled achievement is left as it is. Returns whether it was recorded.
	/// </summary>
	public bool ReportProgress(string achievementID, int actual, int total)
	{
		FAchievementInfo info = GetAchievement(achievementID);

		if(info == null)
		{
			Debug.LogWarning("FAchievement ReportProgress: unknown achievement " + achievementID);
			return false;
		}

		if(info.disable || info.completed || total <= 0)
			return false;

		if(info.total == total && actual <= info.actual)
			return false;

		info.actual = Mathf.Clamp(actual, 0, total);
		info.total = total;

		FAccountBase account = CurrentAccount;
		if(account != null)
			account.SubmitAchievement(info.achievementID, info.actual + "/" + info.total);

		FSocialPlatform sp = FSocialPlatform.ActiveSocialPlatform;
		if(sp != null && sp.SupportsAchievements && sp.IsLoggedIn)
			sp.SubmitAchievement(100f * info.actual / info.total, info.achievementID);

		if(onAchievementProgressUpdate != null)
			onAchievementProgressUpdate(info, info.actual, info.total);

		if(info.completed && MainController.persistantGUI != null && MainController.persistantGUI.achievementPopUp != null)
			MainController.persistantGUI.achievementPopUp.ShowPopUp("Achievement unlocked: " + info.name);

		return true;
	}
}
