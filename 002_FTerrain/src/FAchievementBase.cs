using UnityEngine;

/// <summary>
/// Receives the achievement that was set up and its ID.
/// </summary>
public delegate void FAchievementBaseSetupDelegate (FAchievementBase achievement,int ID);
/// <summary>
/// Receives the completed achievement, its ID and the value reached.
/// </summary>
public delegate void FAchievementBaseCompletitionDelegate (FAchievementBase achievement, int ID, int value);
