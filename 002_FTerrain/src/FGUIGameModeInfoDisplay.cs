/*
 * Lists every player's value for one score of a game mode and lets the user switch between scores.
 * UpdateDisplay stores the game mode, ComputerScoreButtons builds one selector button for each
 * score with a leaderboard id, and the first of those scores is listed. Each button sends its
 * index to ChangeScoreDisplay, which highlights that button and rebuilds the rows through
 * ShowPlayersStats.
 */
using System.Collections.Generic;
using UnityEngine;

public class FGUIGameModeInfoDisplay : MonoBehaviour
{
    public dfControl mainScrollPanel;
    public dfLabel scrollPanelTitleDisp;
    public dfControl scoreboardButton;
    public FGUIGameModeStatDisplay[] statsDisplay;
    public GameObject statDisplayPrototype;

    public GameObject scoreSelectorButtonPrototype;
    /// <summary>
    /// Index i here matches index i in scButtons.
    /// </summary>
    public dfButton[] scoreSelectorButtons;
    public dfPanel scoreSelector;
    public dfPanelFlowLayout scoreSelectorFlowLayout;

    public FGameMode actualGameMode;
    public string selectedScore;
    /// <summary>
    /// Holds at least one entry after ComputerScoreButtons, an empty string when no score has a
    /// leaderboard id.
    /// </summary>
    private List<string> scButtons;

    public void UpdateDisplay(FGameMode gm)
    {
        selectedScore = string.Empty;
        actualGameMode = gm;

        if (actualGameMode != null)
        {
            ComputerScoreButtons();
            // scButtons[0] always exists here; an empty name makes ShowPlayersStats clear the rows
            // and stop.
            ShowPlayersStats(actualGameMode.players, scButtons[0]);
        }
        else
        {
            Debug.LogError("FGUIGAmeModeInfoDisplay UpdateDisplay GameMode is NULL");
        }
    }

    /// <summary>
    /// Collects score names with a leaderboard id, destroys old selector buttons and builds new
    /// ones.
    /// </summary>
    public void ComputerScoreButtons()
    {
        scButtons = new List<string>();

        if(actualGameMode.scores != null)
        {
            for (int i = 0; i < actualGameMode.scores.Length; i++)
            {
                if (!string.IsNullOrEmpty(actualGameMode.scores[i].leaderboardId)) scButtons.Add(actualGameMode.scores[i].name);
            }
        }

        if(scoreSelectorButtons != null)
        {
            for (int i = 0; i < scoreSelectorButtons.Length; i++)
            {
                if (scoreSelectorButtons[i] != null) Destroy(scoreSelectorButtons[i].gameObject);
            }
        }

        if (scButtons.Count > 0)
        {
            scoreSelectorButtons = new dfButton[scButtons.Count];
            // The prototype is active while being cloned so the clones are active, then
            // deactivated so the template stays hidden.
            scoreSelectorButtonPrototype.SetActive(true);

            for (int i = 0; i < scoreSelectorButtons.Length; i++)
            {
                scoreSelectorButtons[i] = ((GameObject)Instantiate(scoreSelectorButtonPrototype)).GetComponent<dfButton>();
                // Each button is set up to send its own index i as a value to ChangeScoreDisplay
                // on this object.
                scoreSelectorButtons[i].gameObject.GetComponent<FGUIButton>().message.commValue = i;
                scoreSelectorButtons[i].gameObject.GetComponent<FGUIButton>().message.messageType = FGeneralObjMessageType.Value;
                scoreSelectorButtons[i].gameObject.GetComponent<FGUIButton>().message.message = "ChangeScoreDisplay";
                scoreSelectorButtons[i].gameObject.GetComponent<FGUIButton>().message.SetTarget(gameObject);
                scoreSelectorButtons[i].gameObject.GetComponent<FGUIButton>().Text = scButtons[i];
                scoreSelector.AddControl(scoreSelectorButtons[i]);
            }

            scoreSelectorButtonPrototype.SetActive(false);
            selectedScore = scButtons[0];
        }
        else
        {
            selectedScore = string.Empty;
            // Placeholder so scButtons[0] exists.
            scButtons.Add(selectedScore);
        }

        if(scoreSelectorFlowLayout != null)scoreSelectorFlowLayout.PerformLayout();
    }

    public void ShowPlayersStats(List<FGameModePlayer> pls, string scoreName)
    {
        ClearStatDisplay();

        // Rows are cleared first, so no players or no score name leaves an empty list.
        if (pls == null || string.IsNullOrEmpty(scoreName)) return;

        statsDisplay = new FGUIGameModeStatDisplay[pls.Count];

        if(scrollPanelTitleDisp != null) scrollPanelTitleDisp.Text = scoreName;

        statDisplayPrototype.SetActive(true);

        for (int i = 0; i < statsDisplay.Length; i++)
        {
            statsDisplay[i] = ((GameObject)Instantiate(statDisplayPrototype)).GetComponent<FGUIGameModeStatDisplay>();
            mainScrollPanel.AddControl(statsDisplay[i].gameObject.GetComponent<dfControl>());
            int self = 0;
            if (pls[i].player.isLocal) self = 1;

            string val = pls[i].GetScore(scoreName).GetFormatted();
            // Zero scores show "--:--:--"; self is 1 only for the local player.
            if (pls[i].GetScore(scoreName).value == 0f) val = "--:--:--";
            statsDisplay[i].Show(pls[i].player.PlayerName, val, pls[i].rank, self);
        }

        statDisplayPrototype.SetActive(false);
    }

    public void ClearStatDisplay()
    {
        if (statsDisplay != null)
        {
            if (statsDisplay.Length > 0)
            {
                for (int i = 0; i < statsDisplay.Length; i++)
                {
                    if (statsDisplay[i] != null) Destroy(statsDisplay[i].gameObject);
                }
            }
        }
    }

    /// <summary>
    /// The value is rounded to a button index; 1.0 selects the second score, turns that button
    /// green and the others white.
    /// </summary>
    public void ChangeScoreDisplay(float vl)
    {
        selectedScore = scButtons[Mathf.RoundToInt(vl)];

        for(int i = 0; i < scoreSelectorButtons.Length; i++)
        {
            if (i == Mathf.RoundToInt(vl)) scoreSelectorButtons[i].NormalBackgroundColor = Color.green;
            else scoreSelectorButtons[i].NormalBackgroundColor = Color.white;
        }

        ShowPlayersStats(actualGameMode.players, selectedScore);
    }

    public void ShowLeaderboardButton()
    {
    }
}
