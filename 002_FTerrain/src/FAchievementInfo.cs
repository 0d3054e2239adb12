using System;

/// <summary>
/// An achievement of the game (FAchievement.achievements): its display name, the id it has on the
/// account and the social platform, and its progress (actual of total) once loaded or reported.
/// </summary>
[Serializable]
public class FAchievementInfo
{
	public string name;
	public string achievementID;
	public bool disable;

	[NonSerialized]
	public int actual;
	[NonSerialized]
	public int total;

	public bool completed
	{
		get { return total > 0 && actual >= total; }
	}
}
