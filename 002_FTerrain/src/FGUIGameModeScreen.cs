/*
 * Switches a shared panel between the mission briefing and the end screen. ShowMissionInfos hides
 * the end panel before showing mission infos, SetupMissionInfos fills mission data without
 * changing visibility, and ShowEndScreen forwards to the end panel's four-argument overload.
 */
using System.Collections.Generic;
using UnityEngine;

public class FGUIGameModeScreen : MonoBehaviour
{
    public dfControl thisPanel;
    public FGUIMissionPanel missionPanel;
    public FGUIGameEndPanel gameEndPanel;

    public void ShowMissionInfos(string gmName, string levelName, dfPanel[] pgs, FDelegate osd)
    {
        thisPanel.IsVisible = true;
        missionPanel.ShowPanel();
        gameEndPanel.HidePanel();
        missionPanel.ShowInfos(gmName, levelName, pgs, osd);
    }

    public void SetupMissionInfos(string gmName, string levelName, dfPanel[] pgs, FDelegate osd)
    {
        missionPanel.SetupInfos(gmName, levelName, pgs, osd);
    }

    public void ShowEndScreen(bool allowNextMission, bool success, List<FGameModeStat> stats, string title)
    {
        thisPanel.IsVisible = true;
        gameEndPanel.ShowEndScreen(allowNextMission, success, stats, title);
    }
}
