/*
 * Drives a scoreboard panel. Display keeps only the given game-mode stats that have a leaderboard
 * id, builds one selection button per board and, after a short delay, loads the first board.
 * Selecting a board, changing the time scope dropdown and toggling local or online mode all go
 * through ScoreboardSelectionButton. That method asks FScoreboardManager for either a ranking
 * around the player's score or plain high scores. The async callback ScoresReceived caches the
 * list on the matching stat and, if that board is still selected, DisplayResults rebuilds the
 * score lines. A separate path opens the social platform's own leaderboard, logging in first if
 * needed.
 */
using UnityEngine;
using System.Collections.Generic;
using LorsaVex;

public class FGUIScoreboardPanel : FGUIPersistantBasePanel
{
    /// <summary>
    /// Instantiated once per entry in DisplayResults; each instance must carry an FGUIScoreLine
    /// component.
    /// </summary>
    public GameObject scoreLinePrefab;

    public dfPanelFlowLayout scoreDisplayPanelFlow;
    public FGUIScoreLine[] actualScoreLines;
    public dfLabel scoreboardName;
    /// <summary>
    /// Instantiated once per leaderboard in Display; its dfControl is stored in scoreboardButtons.
    /// </summary>
    public GameObject scoreboardSelectionButtonPrefab;
    public dfPanelFlowLayout scoreboardSelection_flow;
    /// <summary>
    /// When set, new selection buttons are added as child controls here; otherwise they are
    /// parented directly under scoreboardSelection_flow's transform.
    /// </summary>
    public dfControl scoreboardSelection_flowPanel;
    public GameObject[] scoreboardSelectionButtons;
    /// <summary>
    /// Parallel to realScoreboards: button i selects realScoreboards[i]. Rebuilt from scratch on
    /// each Display call.
    /// </summary>
    public dfControl[] scoreboardButtons;
    public dfDropdown timeScopeDropdown;
    /// <summary>
    /// Items shown in timeScopeDropdown; the selected index reaches GetScores, which maps 0, 1 and
    /// 2 to all time, this week and this month.
    /// </summary>
    public string[] timeScopes;
    public FGUIBasePanel loadingPanel;

    public dfButton scoreboardModeButton;
    public bool localScoreMode;

    public dfLabel emptyScoreboardsMessage;

    /// <summary>
    /// Holds only the stats passed to Display that have a non-empty leaderboardId; indexes here
    /// match button indexes and currentButtonIndex.
    /// </summary>
    private List<FGameModeStat> realScoreboards;
    /// <summary>
    /// Set when a request is sent and cleared when ScoresReceived runs.
    /// </summary>
    private bool gettingScores;
    /// <summary>
    /// The board currently selected; ScoresReceived only redraws when a response's identifier
    /// matches this board's id.
    /// </summary>
    private FGameModeStat actualLedearboard;
    private int actualTimeScope;
    private bool eventsRegistered;

    public dfSprite dropdownSprite;
    /// <summary>
    /// Tracks the arrow sprite's state so repeated open or close events don't rotate it twice.
    /// </summary>
    private bool dropdownIsOpen;
    /// <summary>
    /// Stored even when no boards exist, so a delayed reselect after a time-scope or mode change
    /// requests the same board again.
    /// </summary>
    private int currentButtonIndex;
    private FGUIScoreLine[] scoreLines;
    /// <summary>
    /// When true, the player is never matched to list entries, so no duplicate removal and no
    /// local-player highlighting happen.
    /// </summary>
    private bool socialPlatformRequest;
    public dfScrollPanel scoreLinesPanel;
    public dfControl[] timeScopeButtons;
    /// <summary>
    /// Index of the selected time scope, read by ScoreboardSelectionButton when it calls GetScores.
    /// </summary>
    private int actualTimeScopeId;
    public int maxScoresToLoad = 20;
    /// <summary>
    /// Number of entries requested from FScoreboardManager per query.
    /// </summary>
    public int resultRange = 10;

    public void OnDropDownButtonPressed()
    {
    }

    private void DropdownOpen(dfDropdown dropdown, dfListbox popup, ref bool overridden)
    {
        if (dropdownIsOpen)
        {
            return;
        }

        dropdownIsOpen = true;
        // Flips the dropdown arrow sprite half a turn about the view axis; DropdownClose turns it
        // back by the same amount.
        dropdownSprite.gameObject.transform.Rotate(Vector3.forward, 180f);
    }

    private void DropdownClose(dfDropdown dropdown, dfListbox popup, ref bool overridden)
    {
        if (!dropdownIsOpen)
        {
            return;
        }

        dropdownIsOpen = false;
        dropdownSprite.gameObject.transform.Rotate(Vector3.forward, -180f);
    }

    #region Unity methods

    public override void Awake()
    {
        base.Awake();
        // Hooked up in Awake and removed in OnDestroy, so the dropdown handlers live as long as
        // the panel.
        RegisterEvents();
    }

    public void OnDestroy()
    {
        DeRegisterEvents();
    }

    #endregion

    #region Events methods

    /** Register internal events **/

    private void RegisterEvents()
    {
        // Guard flag keeps handlers from being added twice if this runs again.
        if (eventsRegistered)
        {
            return;
        }

        timeScopeDropdown.DropdownOpen += new dfDropdown.PopupEventHandler(DropdownOpen);
        timeScopeDropdown.DropdownClose += new dfDropdown.PopupEventHandler(DropdownClose);
        timeScopeDropdown.SelectedIndexChanged += new PropertyChangedEventHandler<int>(TimeScopeChange);

        eventsRegistered = true;
    }

    private void DeRegisterEvents()
    {
        if (!eventsRegistered)
        {
            return;
        }

        // Removing with new delegate instances works because C# delegates compare equal when they
        // share the same target and method.
        timeScopeDropdown.DropdownOpen -= new dfDropdown.PopupEventHandler(DropdownOpen);
        timeScopeDropdown.DropdownClose -= new dfDropdown.PopupEventHandler(DropdownClose);
        timeScopeDropdown.SelectedIndexChanged -= new PropertyChangedEventHandler<int>(TimeScopeChange);

        eventsRegistered = false;
    }

    /** Event for changing the TimeScope **/

    private void TimeScopeChange(dfControl cnt, int id)
    {
        // The dropdown's selected index becomes the new time scope, which leads to a reload of the
        // current board.
        SetTimeScope(id);
    }

    #endregion

    public void Display(string gameModeName, List<FGameModeStat> mainInfo)
    {
        bool isAcctOffline = FAccountsManager.sharedManager.offlineMode; // Get if acct online
        // The mode toggle is hidden when the account is offline and isForcedOfflineMode is false;
        // it stays visible when online or when offline mode is forced.
        bool isOfflineCompletelyForced = isAcctOffline && !FAccountsManager.sharedManager.isForcedOfflineMode;

        scoreboardModeButton.IsVisible = !isOfflineCompletelyForced;         // Allow Toggle?

        // An offline account starts in local score mode and an online one in online mode,
        // replacing any earlier toggle.
        localScoreMode = isAcctOffline; // force local scores if offline
        SetScoreboardModeButtonTxt();   // Update offline Text

        ClearScoreLines();

        if (emptyScoreboardsMessage != null)
        {
            emptyScoreboardsMessage.IsVisible = false;
        }
        ShowPanel();

        scoreboardName.Text = gameModeName;

        int i = 0;

        realScoreboards = new List<FGameModeStat>();

        // Stats without a leaderboard id have no scoreboard to query, so they get no button; for
        // example, three stats with ids "", "a" and "b" yield two boards and two buttons.
        for (i = 0; i < mainInfo.Count; i++)
        {
            if (!string.IsNullOrEmpty(mainInfo[i].leaderboardId))
            {
                realScoreboards.Add(mainInfo[i]);
            }
        }

        timeScopeDropdown.Items = timeScopes;
        // Each Display resets the time scope list and its selection to the first entry.
        timeScopeDropdown.SelectedIndex = 0;

        if (scoreboardButtons != null && scoreboardButtons.Length > 0)
        {
            for (i = 0; i < scoreboardButtons.Length; i++)
            {
                // DestroyImmediate removes the old buttons at once, so they are gone before the
                // new buttons are added to the same layout below.
                DestroyImmediate(scoreboardButtons[i].gameObject);
            }
        }
        scoreboardButtons = null;

        scoreboardButtons = new dfControl[realScoreboards.Count];
        dfPanel forseResizePanel = scoreboardSelection_flow.gameObject.GetComponent<dfPanel>();

        for (i = 0; i < realScoreboards.Count; i++)
        {
            GameObject newscoreboardButton = (GameObject)Instantiate(scoreboardSelectionButtonPrefab);

            scoreboardButtons[i] = newscoreboardButton.GetComponent<dfControl>();

            if (scoreboardSelection_flowPanel != null)
            {
                scoreboardSelection_flowPanel.AddControl(scoreboardButtons[i]);
            }
            else
            {
                newscoreboardButton.transform.parent = scoreboardSelection_flow.gameObject.transform;
            }

            // Configures the button to message this panel's ScoreboardSelectionButton method with
            // its index i as the value; that method rounds the value back to an int.
            FGeneralObjMessage genericMessage = new FGeneralObjMessage();
            genericMessage.SetTarget(gameObject);
            genericMessage.commValue = i;
            genericMessage.messageType = FGeneralObjMessageType.Value;
            genericMessage.message = "ScoreboardSelectionButton";
            genericMessage.ready = true;
            newscoreboardButton.SendMessage("SetMessage", genericMessage);

            // When the flow layout object also has a dfPanel, the button is added to it as a
            // control too.
            if (forseResizePanel != null)
            {
                forseResizePanel.AddControl(scoreboardButtons[i]);
            }
            // ZOrder follows the board index, so the flow layout orders buttons in realScoreboards
            // order.
            scoreboardButtons[i].ZOrder = i;
            FGUIButton.SetText(scoreboardButtons[i] as dfButton, realScoreboards[i].name);
        }

        if (realScoreboards.Count > 0)
        {
            // The first board loads after a 0.1 second delay; with no boards nothing is requested
            // and the score area stays cleared.
            FMonoTools.FInvoke(FirstScoreboardLoad, 0.1f);
        }

        if (scoreboardSelection_flow != null)
        {
            scoreboardSelection_flow.PerformLayout();
        }
    }

    private void PerformLaoyut()
    {
        if (scoreboardSelection_flow != null)
        {
            scoreboardSelection_flow.PerformLayout();
        }
    }

    public override void HidePanel()
    {
        base.HidePanel();
    }

    public void GetScores(FGameModeStat info, int timeScope = 0, bool localMode = false)
    {
        loadingPanel.ShowPanel();
        FDTTimeScope desiredTimeScope = FDTTimeScope.All;
        // Any scope other than 0, 1 or 2 keeps the default of all time.
        switch (timeScope)
        {
            case 0:
                desiredTimeScope = FDTTimeScope.All;
                break;
            case 1:
                desiredTimeScope = FDTTimeScope.ThisWeek;
                break;
            case 2:
                desiredTimeScope = FDTTimeScope.ThisMonth;
                break;
        }
        info.UpdateLocalPlayerScore();
        // A cached network score, when present, overrides the stat's value before the query type
        // is chosen.
        if (info.netScoreInfo != null)
        {
            info.value = FGameModeStat.ConvertScoreToFloat(info.netScoreInfo.Value);
        }
        // With a non-default score and an online account, the ranking query centred on that score
        // is sent; otherwise the top resultRange high scores from position 0 are fetched. Both
        // replies end in ScoresReceived.
        if (info.value != info.defaultValue && !FAccountsManager.sharedManager.offlineMode)
        {
            FScoreboardManager.GetRanking(info.leaderboardId, FGameModeStat.ConvertScoreToInt64(info.value), desiredTimeScope, new System.Action<string, FNetPlayerScore, List<LorsaVex.Ranking>>(ScoresReceived), resultRange, localMode);
        }
        else
        {
            FScoreboardManager.GetHighScores(info.leaderboardId, 0, resultRange, desiredTimeScope, new System.Action<string, List<LorsaVex.Ranking>>(ScoresReceived), localMode);
        }
        this.gettingScores = true;
    }

    public void FirstScoreboardLoad()
    {
        actualTimeScope = 0;
        ScoreboardSelectionButton(0);
        SetTimeScope(0);
        if (scoreboardSelection_flow != null)
        {
            scoreboardSelection_flow.PerformLayout();
        }
    }

    private void ScoreboardReselectCurrentButton()
    {
        ScoreboardSelectionButton(currentButtonIndex);
    }

    public void ScoreboardSelectionButton(float tmpId)
    {
        int id = Mathf.RoundToInt(tmpId);
        currentButtonIndex = id;
        // With no boards the index is kept but no request is made.
        if (realScoreboards == null || realScoreboards.Count == 0)
        {
            return;
        }
        // id must be a valid index into realScoreboards.
        actualLedearboard = realScoreboards[id];

        GetScores(actualLedearboard, actualTimeScopeId, localMode: localScoreMode);

        if (scoreboardButtons != null && scoreboardButtons.Length > 0)
        {
            // Only the button whose index equals the selection gets focus, marking the selected
            // board.
            for (int i = 0; i < scoreboardButtons.Length; i++)
            {
                if (i == tmpId)
                {
                    scoreboardButtons[i].Focus();
                }
                else
                {
                    scoreboardButtons[i].Unfocus();
                }
            }
        }
    }

    public void ScoresReceived(string identifier, List<LorsaVex.Ranking> results)
    {
        // The high-scores reply carries no player score, so null is passed and the stat's existing
        // netScoreInfo is kept.
        ScoresReceived(identifier, null, results);
    }

    public void ScoresReceived(string identifier, FNetPlayerScore score, List<LorsaVex.Ranking> results)
    {
        // Every reply is cached on the stat with the same leaderboard id, even if the user has
        // already switched to another board.
        for (int i = 0; i < realScoreboards.Count; i++)
        {
            if (realScoreboards[i] != null && realScoreboards[i].leaderboardId == identifier)
            {
                if (score != null)
                {
                    realScoreboards[i].netScoreInfo = score;
                }
                realScoreboards[i].netScores = results;
                break;
            }
        }
        // Only the selected board is redrawn; a late reply for another board updates just its
        // cache.
        if (actualLedearboard.leaderboardId == identifier)
        {
            DisplayResults(actualLedearboard);
        }
        scoreLinesPanel.ScrollToTop();
        loadingPanel.HidePanel();

        gettingScores = false;
    }

    private void _DisplayResults_DeleteCloneIfExists(string userID, long score, List<LorsaVex.Ranking> rankList)
    {
        bool foundSearchedDuplicate = false;
        int firstFoundIndex = -1, secondFoundIndex = -1;

        for (int i = 0; i < rankList.Count; i++)
        {
            // Entries with no user id fall back to their alias so the comparison below has a
            // string. Ranking is a value type, so the copy is changed and written back into the
            // list.
            if (rankList[i].userId == null)
            {
                LorsaVex.Ranking rank3 = rankList[i];
                rank3.userId = rank3.userAlias;
                rankList[i] = rank3;
            }

            // Matching is skipped for social platform requests and when the account is not logged
            // in.
            if (!this.socialPlatformRequest && FAccountsManager.sharedManager.CurrentAccount.IsLoggedIn)
            {
                if (rankList[i].userId.CompareTo(userID) == 0)
                {
                    if (rankList[i].score == score)
                    {
                        if (!foundSearchedDuplicate)
                        {
                            foundSearchedDuplicate = true;
                            firstFoundIndex = i;
                        }
                        else
                        {
                            secondFoundIndex = i;
                        }
                    }
                }
            }
        }

        // Only the last matching entry after the first is removed, and every entry after it moves
        // up one rank. Example: matches at indexes 2 and 5 remove index 5, and the entries from
        // index 5 on each lose one rank. A single match, or none, leaves the list as it was.
        if (secondFoundIndex > 0)
        {
            rankList.RemoveAt(secondFoundIndex);
            _DisplayResults_DecrementRankFromIndex(secondFoundIndex, rankList);
        }
    }

    private void _DisplayResults_DecrementRankFromIndex(int startIndex, List<LorsaVex.Ranking> rankList)
    {
        // Each entry is rebuilt and stored back, since editing a struct read from the list changes
        // only a copy; rank is unsigned, so the step uses 1uL.
        for (int i = startIndex; i < rankList.Count; i++)
        {
            LorsaVex.Ranking rank = rankList[i];
            LorsaVex.Ranking rankInverted;
            rankInverted.userId = rank.userId;
            rankInverted.userAlias = rank.userAlias;
            rankInverted.rank = rank.rank - 1uL;
            rankInverted.score = rank.score;

            rankList[i] = rankInverted;
        }
    }

    /// <summary>
    /// Mirror of _DisplayResults_DecrementRankFromIndex: from startIndex to the end, each entry's
    /// rank goes up by one.
    /// </summary>
    private void _DisplayResults_IncrementRankFromIndex(int startIndex, List<LorsaVex.Ranking> rankList)
    {
        for (int i = startIndex; i < rankList.Count; i++)
        {
            LorsaVex.Ranking rank = rankList[i];
            LorsaVex.Ranking rankInverted;
            rankInverted.userId = rank.userId;
            rankInverted.userAlias = rank.userAlias;
            rankInverted.rank = rank.rank + 1uL;
            rankInverted.score = rank.score;

            rankList[i] = rankInverted;
        }
    }

    private void _DisplayResults_AddLastResultInList(string localUserID, string localUserAlias, long localLastUserScore, List<LorsaVex.Ranking> rankList)
    {
        // The account's datum for this leaderboard decides whether lower or higher scores rank
        // first; without a datum the last result is not added.
        GameDatum gameDatum = FAccountsManager.sharedManager.CurrentAccount.GetDatum(actualLedearboard.leaderboardId, GDBValueType.Int, -1, -1);
        if (gameDatum == null)
        {
            return;
        }

        GameDatumMergeCondition gameDatumMergeCondition = gameDatum.mergeCondition;

        // IfSmaller treats lower as better, and the result goes before the first listed score it
        // beats. Example: ranks 3 and 4 with scores 100 and 200 and a last score of 150: it is
        // inserted at index 1 with rank 3, then the increment pass gives it rank 4 and moves the
        // 200 entry to rank 5. If it beats no score, nothing is added.
        if (gameDatumMergeCondition == GameDatumMergeCondition.IfSmaller)
        {
            for (int i = 0; i < rankList.Count; i++)
            {
                long score = rankList[i].score;
                if (localLastUserScore < score)
                {
                    LorsaVex.Ranking rank;
                    rank.userId = localUserID;
                    rank.userAlias = localUserAlias;
                    rank.score = localLastUserScore;
                    rank.rank = rankList[i].rank - 1uL;

                    rankList.Insert(i, rank);

                    _DisplayResults_IncrementRankFromIndex(i, rankList);
                    return;
                }
            }
        }
        else if (gameDatumMergeCondition == GameDatumMergeCondition.IfBigger || gameDatumMergeCondition == GameDatumMergeCondition.AlwaysAdd)
        {
            for (int i = 0; i < rankList.Count; i++)
            {
                long score = rankList[i].score;

                if (localLastUserScore > score)
                {
                    LorsaVex.Ranking rank;
                    rank.userId = localUserID;
                    rank.userAlias = localUserAlias;
                    rank.score = localLastUserScore;
                    rank.rank = rankList[i].rank - 1uL;

                    rankList.Insert(i, rank);
                    _DisplayResults_IncrementRankFromIndex(i, rankList);
                    return;
                }
            }

            LorsaVex.Ranking newRank;
            newRank.userId = localUserID;
            newRank.userAlias = localUserAlias;
            newRank.score = localLastUserScore;
            // If no listed score is lower, the result is appended one rank below the last listed
            // entry. For example, a last rank of 50 gives rank 51.
            newRank.rank = rankList.Count > 0 ? rankList[rankList.Count - 1].rank + 1uL : 1uL;
            rankList.Add(newRank);
        }
    }

    /// <summary>
    /// Destroys the score line objects built by DisplayResults and drops the array; does nothing
    /// when no lines exist.
    /// </summary>
    private void ClearScoreLines()
    {
        if (scoreLines != null)
        {
            for (int i = 0; i < scoreLines.Length; i++)
            {
                if (scoreLines[i] != null)
                {
                    Destroy(scoreLines[i].gameObject);
                }
            }
            scoreLines = null;
        }
    }

    public void DisplayResults(FGameModeStat leaderboard)
    {
        int i = 0;

        if (leaderboard != null)
        {
            ClearScoreLines();

            // A board whose reply has not arrived has no netScores; this is logged and the list
            // stays cleared.
            if (leaderboard.netScores == null)
            {
                Debug.LogError("FGUIScoreaboardPanel   netScores == null");
                return;
            }

            string localPlayerID = FAccountsManager.sharedManager.CurrentAccount.UserID;
            string localUserAlias = FAccountsManager.sharedManager.CurrentAccount.UserAlias;
            // The player's best comes from the network entry when one arrived, otherwise from the
            // stat's own value converted to the integer score form.
            long localPlayerScore = leaderboard.netScoreInfo != null ? leaderboard.netScoreInfo.Value : FGameModeStat.ConvertScoreToInt64(leaderboard.value);
            // A lastValue of 0 means no last result; otherwise it is converted the same way as the
            // best score.
            long localLastScore = leaderboard.lastValue != 0 ? FGameModeStat.ConvertScoreToInt64(leaderboard.lastValue) : 0;

            // Duplicate removal runs first, so at most one copy of the player's best remains
            // before the last result is added.
            _DisplayResults_DeleteCloneIfExists(localPlayerID, localPlayerScore, leaderboard.netScores);

            // The last result is only inserted when it exists and differs from the best, so one
            // score never shows as two lines; the cached netScores list itself is edited.
            if (localLastScore != 0 && localLastScore != localPlayerScore)
            {
                _DisplayResults_AddLastResultInList(localPlayerID, localUserAlias, localLastScore, leaderboard.netScores);
            }

            scoreLines = new FGUIScoreLine[leaderboard.netScores.Count];

            // An empty list shows the empty-scoreboard message, when assigned, and builds no
            // lines.
            if (leaderboard.netScores.Count == 0)
            {
                if (emptyScoreboardsMessage != null)
                {
                    emptyScoreboardsMessage.IsVisible = true;
                }
            }
            else
            {
                if (emptyScoreboardsMessage != null)
                {
                    emptyScoreboardsMessage.IsVisible = false;
                }

                for (i = 0; i < leaderboard.netScores.Count; i++)
                {
                    bool isLocalPLayer = false;
                    bool isLocalLastScore = false;

                    string userID = leaderboard.netScores[i].userId;
                    long score = leaderboard.netScores[i].score;
                    scoreLines[i] = ((GameObject)Instantiate(scoreLinePrefab)).GetComponent<FGUIScoreLine>();
                    scoreLines[i].gameObject.transform.parent = scoreLinesPanel.transform;
                    scoreLines[i].gameObject.SetActive(true);
                    dfPanel sizeSetter = scoreLines[i].GetComponent<dfPanel>();
                    if (sizeSetter != null)
                    {
                        // Each line is stretched to the scroll panel's width while keeping its own
                        // height.
                        sizeSetter.Size = new Vector2(scoreLinesPanel.Size.x, sizeSetter.Size.y);
                    }

                    // Is network score && != null && player has its ID && it is logged in?
                    if (!this.socialPlatformRequest && FAccountsManager.sharedManager.CurrentAccount.IsLoggedIn && localPlayerID.CompareTo(userID) == 0)
                    {
                        isLocalPLayer = true;

                        // Among the player's entries, the one equal to the last score is flagged
                        // so the line can mark it as the latest result.
                        if (score == localLastScore)
                        {
                            isLocalLastScore = true;
                        }
                    }

                    // The list index i goes to the line along with the entry, both local flags and
                    // the board's score type.
                    scoreLines[i].Setup(new FGUIUserScore(leaderboard.netScores[i], isLocalPLayer, leaderboard.scoreType, i, isLocalLastScore));
                }
            }
        }
    }

    public void UpdateScoreLinesLayout()
    {
        // Expects scoreLines from DisplayResults; re-applies each line's order, then lays out the
        // scroll panel.
        for (int i = 0; i < scoreLines.Length; i++)
        {
            scoreLines[i].UpdateOrder();
        }
        scoreLinesPanel.PerformLayout();
    }

    public void SocialPlatformButton()
    {
        // Nothing happens until a board with a leaderboard id is selected.
        if (actualLedearboard == null || string.IsNullOrEmpty(actualLedearboard.leaderboardId))
        {
            return;
        }

        // With an active platform and a logged-in user, the platform's own leaderboard view opens
        // directly; if the user is not logged in, a confirmation asks to log in first.
        if (FSocialPlatform.ActiveSocialPlatform)
        {
            if (FSocialPlatform.ActiveSocialPlatform.IsLoggedIn)
            {
                FSocialPlatform.ActiveSocialPlatform.ShowLeaderboard(actualLedearboard.leaderboardId, 2L);
            }
            else
            {
                string platformName = FSocialPlatform.ActiveSocialPlatform.HumanReadableName;
                MainController.persistantGUI.ShowAcceptWindow(SPLoginDelegate, "Log into " + platformName, "To access " + platformName + " scoreboards login is required, proceed?");
            }
        }
        else
        {
            // SPLoginDelegate is passed here too, but it only acts when a platform exists, so
            // accepting this message does nothing more.
            MainController.persistantGUI.ShowAcceptWindow(SPLoginDelegate, "Social Platform Unavailable", "No social platform is available for this OS, sorry.");
        }
    }

    private void SPLoginDelegate(int status)
    {
        if (status == 1 && FSocialPlatform.ActiveSocialPlatform)
        {
            // Handlers are removed before being added so repeated confirmations never subscribe
            // them twice.
            FSocialPlatform.onLoginSuccess -= OnSPLoginSuccess;
            FSocialPlatform.onLoginFailed -= OnSPLoginFailed;
            FSocialPlatform.onLoginSuccess += OnSPLoginSuccess;
            FSocialPlatform.onLoginFailed += OnSPLoginFailed;
            FSocialPlatform.ActiveSocialPlatform.Login();
            MainController.persistantGUI.ShowStatusPanel("Logging into " + FSocialPlatform.ActiveSocialPlatform.HumanReadableName);
        }
    }

    private void OnSPLoginSuccess()
    {
        // Both handlers unsubscribe on either outcome, so each login attempt is handled once.
        FSocialPlatform.onLoginSuccess -= OnSPLoginSuccess;
        FSocialPlatform.onLoginFailed -= OnSPLoginFailed;

        // Once login succeeds, opens the leaderboard of the currently selected board and clears
        // the status panel.
        FSocialPlatform.ActiveSocialPlatform.ShowLeaderboard(actualLedearboard.leaderboardId, 2L);
        MainController.persistantGUI.HideStatusPanel();
    }

    private void OnSPLoginFailed(string error)
    {
        FSocialPlatform.onLoginSuccess -= OnSPLoginSuccess;
        FSocialPlatform.onLoginFailed -= OnSPLoginFailed;

        MainController.persistantGUI.HideStatusPanel();
        string platformName = FSocialPlatform.ActiveSocialPlatform.HumanReadableName;
        MainController.persistantGUI.ShowAcceptWindow(null, platformName + " login failed",
                                                      "It was not possible to login into " + platformName + ", please try later.", true);
    }

    public void SetTimeScope(float vl)
    {
        // Rounds the value to an index, as the dropdown and the message system both pass numbers.
        actualTimeScopeId = Mathf.RoundToInt(vl);
        if (realScoreboards != null && realScoreboards.Count > 0)
        {
            // Sets the first board as current; the delayed reselect then switches to the board at
            // currentButtonIndex and requests it with the new scope.
            actualLedearboard = realScoreboards[0];
            Invoke("ScoreboardReselectCurrentButton", 0.1f);
        }
        else
        {
            Debug.LogError("SetTimeScope(" + vl + ") - realScoreboards is NULL or empty");
        }
    }

    private void SetScoreboardModeButtonTxt()
    {
        // The label names the mode a press switches to: "Online" while local scores show, "Local"
        // otherwise.
        if (localScoreMode)
            FGUIButton.SetText(scoreboardModeButton, "Online");
        else
            FGUIButton.SetText(scoreboardModeButton, "Local");
    }

    public void ScoreboardModeSelect()
    {
        // Toggling only flips the flag; the delayed reselect re-requests the current board with
        // localMode set to match.
        localScoreMode = !localScoreMode;
        SetScoreboardModeButtonTxt();

        if (localScoreMode)
        {
            // In local mode the stored local scores are also printed to the debug log.
            FLocalScoreboard.DebugPrintLocalScores();
        }

        Invoke("ScoreboardReselectCurrentButton", 0.1f);
    }
}
