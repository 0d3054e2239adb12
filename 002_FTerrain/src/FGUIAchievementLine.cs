/*
 * Shows one achievement's name and progress: Setup stores the info and blanks the progress
 * widgets, then UpdateValues writes "actual/total", the bar fill and the completed mark, skipping
 * any unassigned progress widget.
 */
using UnityEngine;

/// <summary>
/// One line of the achievement panel: the achievement's name and its progress (actual of total).
/// </summary>
public class FGUIAchievementLine : MonoBehaviour
{
	public dfLabel achievementName;
	public dfLabel progressLabel;
	public dfSprite progressBar;
	public dfControl completedMark;

	public FAchievementInfo info;

	public void Setup(FAchievementInfo ach)
	{
		info = ach;

		achievementName.Text = ach.name;

		if(progressLabel != null) progressLabel.Text = string.Empty;
		if(progressBar != null) progressBar.FillAmount = 0f;
		if(completedMark != null) completedMark.IsVisible = false;
	}

	public void UpdateValues(int actual, int total)
	{
		if(progressLabel != null)
		{
			progressLabel.Text = actual + "/" + total;
		}

		// A total of zero or less gives an empty bar rather than dividing by it; 3 of 4 fills
		// 0.75.
		float f = total > 0 ? (float)actual / total : 0f;

		if(progressBar != null) progressBar.FillAmount = f;
		if(completedMark != null) completedMark.IsVisible = total > 0 && actual >= total;
	}
}
