/*
 * Shows the end-of-level screen in two layouts: a first panel with a title, a status line and an
 * optional cup model, and a second panel with stat rows, an optional cloned custom control and a
 * per-player score list. The overloads that take custom content finish by calling the
 * four-argument ShowEndScreen, which shows the panel, sets the right button through
 * HandleNextButton and fills stat rows through ShowStats. ShowPanel mutes player and engine audio
 * and hides the game GUI, and HidePanel restores both and destroys what the panel spawned. Store
 * purchase events and scene resets are subscribed in Awake and removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FGUIGameEndPanel : FGUIBasePanel
{   
    public FGUIButton leftButton;
    public FGUIButton rightButton;
    public FGUIButton centralButton;
    public dfLabel title_disp;
    public dfControl successStamp;
    public dfControl failStamp;
    /// <summary>
    /// Moved to firstPanelCupPos or secondPanelCupPos depending on the layout shown; a spawned cup
    /// is parented to it.
    /// </summary>
    public Transform cupHolder;

    public Transform firstPanelCupPos;
    public Transform secondPanelCupPos;

    public dfPanel firstPanel;
    public dfPanel secondPanel;
    public dfLabel firstPanelTitle;
    public dfLabel firstPanelMainScoreDisp;
    public dfLabel statusDisplay;

    public dfControl mainScrollPanel;
    public dfLabel scrollPanelTitleDisp;
    public dfControl scoreboardButton;
    /// <summary>
    /// ShowStats reuses these rows by index, while ShowOtherPlayersStats replaces the array with
    /// fresh clones of statDisplayPrototype, one per player.
    /// </summary>
    public FGUIGameModeStatDisplay[] statsDisplay;
    public Rect mapCameraPos;
    public FGUIGameModeInfoDisplay gameModeInfoDisplay;
    public FGUISinglePlayerInfo playerInfoDisplay;
    public dfControl sScreen_bottomPanel;
    public FGUISinglePlayerInfo firstPanel_playerInfoDisplay;
    

    public GameObject statDisplayPrototype;

    /// <summary>
    /// HandleNextButton applies these widths to sScreen_bottomPanel: the complete width when the
    /// right button is shown and the reduced width when it is hidden.
    /// </summary>
    public int sScreen_bottomPanel_sizeComplete = 478;
    public int sScreen_bottomPanel_sizeReduced = 289;
    
    protected bool gmEventsRegistered = false;
    private bool localEventsRegistered = false;
    /// <summary>
    /// Game GUI status saved on the first ShowPanel and restored by HidePanel.
    /// </summary>
    bool ggs = false;
    /// <summary>
    /// True between ShowPanel and HidePanel, so repeated ShowPanel calls keep the first saved GUI
    /// status.
    /// </summary>
    private bool panelShown = false;

    /// <summary>
    /// The single cup spawned under cupHolder; destroyed before a new cup is made and in HidePanel.
    /// </summary>
    private GameObject actualCup;

    /// <summary>
    /// Clone of the caller's custom control inside mainScrollPanel; any earlier clone is destroyed
    /// before a new screen is built.
    /// </summary>
    private dfControl lastCustomContent;
    /// <summary>
    /// Last ZOrder handed out in mainScrollPanel: -1 without custom content, 0 once custom content
    /// takes the top slot. ShowStats increments it before each visible stat.
    /// </summary>
    private int zOrderAv;

    private List<FGameModeStat> actualGameModeStats;
    private string gameModeName;

    public List<FGameModePlayer> gameModePlayers;
    /// <summary>
    /// Score name set by the custom-content overload; when it is not empty, UpdatePlayersInfo
    /// rebuilds the player list with it.
    /// </summary>
    protected string aScoreName;

    /// <summary>
    /// The last success and allow-next arguments from ShowEndScreen, kept so PurchasesUpdate can
    /// recompute the right button.
    /// </summary>
    bool allNextMiss = false;
    bool scss = false;

    /// <summary>
    /// Looked up by HandleNextButton and read by NextMissionButton to choose between main menu,
    /// nothing, purchase or loading.
    /// </summary>
    protected FGameModeLevelInfo nextLevel;

    /// <summary>
    /// The flag keeps a second call from adding duplicate handlers; store handlers are added only
    /// if the store instance exists at that moment.
    /// </summary>
    private void RegisterLocalEvents()
    {
        if (localEventsRegistered) return;

        if (FInAppStore.instance != null)
        {
            FInAppStore.instance.itemPurchased += PurchasesUpdate;
            FInAppStore.instance.itemPurchaseFailed += PurchasesUpdate;
        }

        GameController.onSceneReset += OnSceneReset;

        localEventsRegistered = true;
    }

    private void DeRegisterLocalEvents()
    {
        if (!localEventsRegistered) return;

        if (FInAppStore.instance != null)
        {
            FInAppStore.instance.itemPurchased -= PurchasesUpdate;
            FInAppStore.instance.itemPurchaseFailed -= PurchasesUpdate;
        }

        GameController.onSceneReset -= OnSceneReset;

        localEventsRegistered = false;
    }

    public void OnSceneReset()
    {
        HidePanel();
    }

    /// <summary>
    /// Runs on both successful and failed purchases; re-running HandleNextButton with the stored
    /// flags lets the right button change from "BUY" to "Next level" once the level's in-app item
    /// reports available.
    /// </summary>
    public void PurchasesUpdate()
    {
        HandleNextButton(allNextMiss, scss);
    }

    public override void Awake()
    {
        base.Awake();
        RegisterLocalEvents();
    }

    public void OnDestroy()
    {
        DeRegisterLocalEvents();
    }

    /// <summary>
    /// Subscribes UpdatePlayersInfo to player completion on the current game mode; HidePanel calls
    /// the matching deregistration.
    /// </summary>
    public virtual void RegisterGameModeEvents()
    {
        if (gmEventsRegistered) return;

        if (GameController.gameMode != null)
        {
            GameController.gameMode.onPlayerCompletedGameMode += UpdatePlayersInfo;
        }

        gmEventsRegistered = true;
    }

    public virtual void DeRegisterGameModeEvents()
    {
        if (!gmEventsRegistered) return;

        if (GameController.gameMode != null)
        {
            GameController.gameMode.onPlayerCompletedGameMode -= UpdatePlayersInfo;
        }

        gmEventsRegistered = false;
    }

    /// <summary>
    /// The list is built for one score, so it is refreshed only when a score name was supplied.
    /// </summary>
    public virtual void UpdatePlayersInfo(FGameModePlayer gmP)
    {
        if (!string.IsNullOrEmpty(aScoreName))
            ShowOtherPlayersStats(GameController.gameMode.players, aScoreName);
    }

    public override void ShowPanel()
    {
        base.ShowPanel();
        FMainAudioController.TogglePlayerSounds(false);
        FMainAudioController.ToggleLayer(FAudioLayer.Engines, false);
        UnityEngine.Debug.Log("FGUIGameEndPanel --- DEBUG --- FAudioLayer.Engines FALSE");
        
        // ShowEndScreen overloads can call ShowPanel more than once; capturing again would record
        // the game GUI as already switched off.
        if (!panelShown) ggs = GameController.sceneGUIController.gameGUIStatus;
        panelShown = true;
        GameController.sceneGUIController.ToggleGameGUI(false);
    }

    /// <summary>
    /// Reverses ShowPanel: unsubscribes game-mode events, destroys the custom content and cup,
    /// resets labels and rows, restores audio and, only if the panel was shown, the saved game GUI
    /// status.
    /// </summary>
    public override void HidePanel()
    {
        base.HidePanel();
        DeRegisterGameModeEvents();

        if (lastCustomContent != null)
        {
            Destroy(lastCustomContent.gameObject);
            lastCustomContent = null;
        }

        if (actualCup != null) Destroy(actualCup);

        ClearPanel();
        FMainAudioController.TogglePlayerSounds(true);       
        FMainAudioController.ToggleLayer(FAudioLayer.Engines, true);
        if (panelShown) GameController.sceneGUIController.ToggleGameGUI(ggs);
        panelShown = false;
        GameController.sceneGUIController.ToggleBlackOverlay(false);
    }

    /// <summary>
    /// First-panel layout without a cup; an empty message or status hides that label. gm must not
    /// be null when firstPanel_playerInfoDisplay is assigned.
    /// </summary>
    public virtual void ShowFirstPanel(string message, string rank, FGameMode gm, string status = "")
    {
        secondPanel.IsVisible = false;
        firstPanel.IsVisible = true;

        ShowPanel();

        if (!string.IsNullOrEmpty(message))
        {
            firstPanelTitle.Text = message;
            firstPanelTitle.IsVisible = true;
        }
        else firstPanelTitle.IsVisible = false;

        if(!string.IsNullOrEmpty(status))
        {
            statusDisplay.IsVisible = true;
            statusDisplay.Text = status;
        }
        else statusDisplay.IsVisible = false;

        if (firstPanel_playerInfoDisplay != null)
        {
            firstPanel_playerInfoDisplay.UpdateDisplay(gm.localGMPlayer);
        }
    }

    public virtual void ShowFirstPanel(string message, string rank, GameObject cupPrefab, Color cupColor, string mainScoreDisp, string status = "")
    {
        secondPanel.IsVisible = false;
        firstPanel.IsVisible = true;

        ShowPanel();

        // The holder is moved before Instantiate so the cup spawns at the first-panel position.
        cupHolder.position = firstPanelCupPos.position;

        if (!string.IsNullOrEmpty(message))
        {
            firstPanelTitle.Text = message;
            firstPanelTitle.IsVisible = true;
        }
        else firstPanelTitle.IsVisible = false;

        if (!string.IsNullOrEmpty(mainScoreDisp))
        {
            firstPanelMainScoreDisp.Text = message;
            firstPanelMainScoreDisp.IsVisible = true;
        }
        else firstPanelMainScoreDisp.IsVisible = false;

        if(!string.IsNullOrEmpty(status))
        {
            statusDisplay.IsVisible = true;
            statusDisplay.Text = status;
        }
        else statusDisplay.IsVisible = false;

        if (actualCup != null) Destroy(actualCup);

        if (cupPrefab != null)
        {
            actualCup = (GameObject) Instantiate(cupPrefab, cupHolder.position, cupHolder.rotation);
            actualCup.transform.parent = cupHolder;
            // DontRequireReceiver lets prefabs without SetColor or SetCubemap handlers spawn
            // without an error.
            actualCup.SendMessage("SetColor", cupColor, SendMessageOptions.DontRequireReceiver);
            actualCup.SendMessage("SetCubemap", GameController.sceneGUIController.GetActualCubemap(), SendMessageOptions.DontRequireReceiver);
        }

        if (!string.IsNullOrEmpty(mainScoreDisp))
        {
            firstPanelMainScoreDisp.IsVisible = true;
            firstPanelMainScoreDisp.Text = mainScoreDisp;
        }
        else firstPanelMainScoreDisp.IsVisible = false;
    }

    /// <summary>
    /// Resets the title to "No Mission", destroys custom content, and hides both stamps and every
    /// row in statsDisplay.
    /// </summary>
    public void ClearPanel()
    {
        title_disp.Text = "No Mission";

        if(lastCustomContent != null)
        {
            Destroy(lastCustomContent.gameObject);
            lastCustomContent = null;
        }

        if(successStamp != null)successStamp.IsVisible = false;
        if (failStamp != null) failStamp.IsVisible = false;
        for (int i = 0; i < statsDisplay.Length; i++) statsDisplay[i].Hide();
    }

    /// <summary>
    /// Second-panel layout built from a game mode: turns on the black overlay, hides the scoreboard
    /// button when there are no stats, and points the map camera at mapCameraPos in complete mode.
    /// gm must not be null when either info display is assigned.
    /// </summary>
    public virtual void ShowEndScreen(bool allowNextMission, bool success, string title, FGameMode gm, List<FGameModeStat> localPlayerStats)
    {
        if(lastCustomContent != null)
        {
            Destroy(lastCustomContent.gameObject);
            lastCustomContent = null;
        }
        GameController.sceneGUIController.ToggleBlackOverlay(true);
        // -1 so that, with no custom content here, the first visible stat gets ZOrder 0.
        zOrderAv = -1;
        ShowPanel();

        cupHolder.position = secondPanelCupPos.position;

        secondPanel.IsVisible = true;
        firstPanel.IsVisible = false;

        gameModeName = title;
        title_disp.Text = gameModeName;

        if (localPlayerStats == null || localPlayerStats.Count == 0) scoreboardButton.IsVisible = false;
        else scoreboardButton.IsVisible = true;

        HandleNextButton(allowNextMission, success);
        scss = success;
        allNextMiss = allowNextMission;
        actualGameModeStats = localPlayerStats;

        if (actualGameModeStats != null) ShowStats(actualGameModeStats);
        else Debug.LogWarning("FGUIGameEndPanel ShowEndScreen stats is null!!!", this);

        if (gameModeInfoDisplay != null)
        {
            gameModeInfoDisplay.UpdateDisplay(gm);
        }

        if (playerInfoDisplay != null)
        {
            playerInfoDisplay.UpdateDisplay(gm.localGMPlayer);
        }

        if (GameController.sceneGUIController.camera_map != null) GameController.sceneGUIController.camera_map.SetCamera(mapCameraPos, FGameMapMode.Complete, true);
    }

    /// <summary>
    /// Clones customContent into the scroll panel, runs the four-argument overload, then lists
    /// gmPlayers by scoreName. Returns the clone, or null when no custom content was given.
    /// </summary>
    public virtual dfControl ShowEndScreen(bool allowNextMission, bool success, dfControl customContent, string title, List<FGameModeStat> localPlayerStats, List<FGameModePlayer> gmPlayers, string scoreName = null)
    {
        if (lastCustomContent != null)
        {
            Destroy(lastCustomContent.gameObject);
            lastCustomContent = null;
        }
        aScoreName = scoreName;
        gameModeName = title;
        title_disp.Text = gameModeName;
        zOrderAv = -1;
        gameModePlayers = gmPlayers;

        if (customContent != null)
        {
            lastCustomContent = ((GameObject)Instantiate(customContent.gameObject)).GetComponent<dfControl>();
            // Width is forced to the scroll panel's while height is kept; a 300×120 template in a
            // 500-wide panel becomes 500×120.
            Vector2 v = lastCustomContent.Size;
            v.x = mainScrollPanel.Size.x;
            lastCustomContent.Size = v;
            mainScrollPanel.AddControl(lastCustomContent);
            // The custom content takes the top slot, so with zOrderAv at 0 the first stat row gets
            // ZOrder 1.
            lastCustomContent.ZOrder = 0;
            zOrderAv = 0;

            // The template may be an inactive object, and its clone starts in the same state.
            if (lastCustomContent.gameObject.activeSelf == false)
            {
                lastCustomContent.gameObject.SetActive(true);
            }
        }

        ShowEndScreen(allowNextMission, success, localPlayerStats, title);

        if (gameModePlayers != null)
        {
            ShowOtherPlayersStats(gameModePlayers, scoreName);
        }
        return lastCustomContent;
    }

    /// <summary>
    /// Same cloning as the other custom-content overload, but without a player list; stats are
    /// shown and the four-argument overload is then run.
    /// </summary>
    public virtual dfControl ShowEndScreen(bool allowNextMission, bool success, dfControl customContent, List<FGameModeStat> stats, string title)
    {
        if (lastCustomContent != null)
        {
            Destroy(lastCustomContent.gameObject);
            lastCustomContent = null;
        }

        actualGameModeStats = stats;
        gameModeName = title;

        title_disp.Text = gameModeName;

        zOrderAv = -1;

        if (customContent != null)
        {
            lastCustomContent = ((GameObject)Instantiate(customContent.gameObject)).GetComponent<dfControl>();
                Vector2 v = lastCustomContent.Size;
                v.x = mainScrollPanel.Size.x;
                lastCustomContent.Size = v;
                mainScrollPanel.AddControl(lastCustomContent);
                lastCustomContent.ZOrder = 0;
                zOrderAv = 0;

            if(lastCustomContent.gameObject.activeSelf == false)
            {
                lastCustomContent.gameObject.SetActive(true);
            }
        }

        if (stats != null) ShowStats(stats);
        else Debug.LogWarning("FGUIGameEndPanel ShowEndScreen stats is null!!!", this);

        ShowEndScreen(allowNextMission, success, stats, title);

        return lastCustomContent;
    }

    /// <summary>
    /// Core second-panel setup used by the other overloads and by FGUIGameModeScreen; cupHolder is
    /// optional here.
    /// </summary>
    public virtual void ShowEndScreen(bool allowNextMission, bool success, List<FGameModeStat> stats, string title)
    {
        Debug.Log("FGUIGameEndPanel  ShowEndScreen  title = "+title);

        ShowPanel();

        if(cupHolder != null)cupHolder.position = secondPanelCupPos.position;

        secondPanel.IsVisible = true;
        firstPanel.IsVisible = false;

        gameModeName = title;
        title_disp.Text = title;

        if (stats == null || stats.Count == 0) scoreboardButton.IsVisible = false;
        else scoreboardButton.IsVisible = true;

        HandleNextButton(allowNextMission, success);
        // Stored after HandleNextButton so later purchase events reuse the same arguments.
        scss = success;
        allNextMiss = allowNextMission;
        actualGameModeStats = stats;

        if (stats != null) ShowStats(stats);
    }
    
    /// <summary>
    /// Right button rules when both flags are true: next level locked gives "Locked", in-app item
    /// available gives "Next level", otherwise "BUY", and no next level gives "THE END". In any
    /// other case the button is hidden and the bottom panel takes the reduced width.
    /// </summary>
    public virtual void HandleNextButton(bool allowNextMission, bool success)
    {
        Vector2 v = Vector2.zero;
        if(sScreen_bottomPanel != null) v = sScreen_bottomPanel.Size;
        if (allowNextMission && success)
        {
            rightButton.gameObject.SetActive(true);

            nextLevel = MainController.gameModeHandler.GetNextLevel();

            if(nextLevel != null)
            {
                if(!nextLevel.gameLock.IsAvailable()) rightButton.Text = "Locked";
                else if(nextLevel.inApp.IsAvailable()) rightButton.Text = "Next level";
                else rightButton.Text = "BUY";
            }
            else rightButton.Text = "THE END";
            
            if(sScreen_bottomPanel != null) v.x = sScreen_bottomPanel_sizeComplete; 
        }
        else
        {
            if (sScreen_bottomPanel != null) v.x = sScreen_bottomPanel_sizeReduced;
            rightButton.gameObject.SetActive(false);
        }
        
        if(sScreen_bottomPanel != null) sScreen_bottomPanel.Size = v;
    }

    /// <summary>
    /// Destroys the old rows and builds one row per player. pls must not be null.
    /// </summary>
    public virtual void ShowOtherPlayersStats(List<FGameModePlayer> pls, string scoreName)
    {
        ClearStatDisplay();

        statsDisplay = new FGUIGameModeStatDisplay[pls.Count];

        scrollPanelTitleDisp.Text = scoreName;

        for (int i = 0; i < statsDisplay.Length; i++)
        {
            statsDisplay[i] = ((GameObject)Instantiate(statDisplayPrototype)).GetComponent<FGUIGameModeStatDisplay>();
            mainScrollPanel.AddControl(statsDisplay[i].gameObject.GetComponent<dfControl>());
            int self = 0;
            if (pls[i].player.isLocal) self = 1;

            string val = pls[i].GetScore(scoreName).GetFormatted();
            // A zero score shows the "--:--:--" placeholder instead of a formatted value; self is
            // 1 only for the local player.
            if (pls[i].GetScore(scoreName).value == 0f) val = "--:--:--";
            statsDisplay[i].Show(pls[i].player.PlayerName, val, pls[i].rank, self);
        }
    }

    public virtual void ClearStatDisplay()
    {
        if(statsDisplay != null)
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
    /// Rows map to stats by index; a missing, null or hideFromGUI stat hides its row. Example: with
    /// zOrderAv at 0 and stats [a, hidden b, c], rows 0 and 2 show at ZOrder 1 and 2 and row 1 is
    /// hidden.
    /// </summary>
    public virtual void ShowStats(List<FGameModeStat> stats)
    {
        Debug.Log("ShowStats stats.Count " + stats.Count);

        for (int i = 0; i < statsDisplay.Length; i++)
        {
            if (stats != null && i < stats.Count && stats[i] != null && !stats[i].hideFromGUI)
            {
                zOrderAv++;
                statsDisplay[i].Show(stats[i], zOrderAv);
            }
            else statsDisplay[i].Hide();
        }
    }

    /// <summary>
    /// Follows the same branches as the right button label: no next level goes to the main menu, a
    /// locked level does nothing, an unpurchased level starts a purchase and an available level
    /// loads.
    /// </summary>
    public virtual void NextMissionButton()
    {
        if(nextLevel == null)
        {
            MainMenuButton();
            return;
        }

        if(!nextLevel.gameLock.IsAvailable()) return;

        if (!nextLevel.inApp.IsAvailable())
        {
            // The purchase result returns through PurchasesUpdate, which refreshes the button
            // label.
            FInAppStore.instance.PurchaseItem(nextLevel.inApp);
            return;
        }

        LoadNextMission();
    }

    /// <summary>
    /// HidePanel runs first so audio and game GUI are restored before the next level starts.
    /// </summary>
    public virtual void LoadNextMission()
    {
        HidePanel();
        MainController.gameModeHandler.NextLevel();
    }

    public void InAppSuccess(int vl)
    {
    }

    public void MainMenuButton()
    {
        HidePanel();
        GameController.sceneGUIController.LoadMainMenu();
    }

    public void RetryButton()
    {
        HidePanel();
        MainController.gameModeHandler.actualGameModeLevel.Retry();
    }

    
    /// <summary>
    /// Opens the scoreboard with the title and stats from the latest ShowEndScreen.
    /// </summary>
    public void ShowLeaderboardButton()
    {
        MainController.persistantGUI.ShowScoreboardPanel(gameModeName, actualGameModeStats);
    }

    public void SettingsButton()
    {
        MainController.persistantGUI.ShowGeneralSettingsPanel();
    }
}
