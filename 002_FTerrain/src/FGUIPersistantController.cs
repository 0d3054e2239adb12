using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The GUI that lives through every scene (MainController.persistantGUI): accept window, status
/// panel, loading and logo screens, text field, account, login, scoreboard, achievement and settings
/// panels. Each call hands on to the panel that does the work.
/// </summary>
public class FGUIPersistantController : FGameGUIController
{
	public FGUIGeneralAcceptWindow acceptWindow;
	public FGUIGeneralStatusDisplayPanel statusDisplayPanel;
	public FGUIGeneralTextFieldPanel textFieldPanel;
	public FGUIBasePanel generalLoadingScreen;
	public FGUIBasePanel logoScreen;

	public FGUILoginPanel loginPanel;
	public FGUIFirstLoginPanel firstLoginPanel;
	public FGUIAccountPanel accountPanel;
	public FGUIScoreboardPanel scoreboardPanel;
	public FGUIAchievementPanel achievementPanel;
	public FGUIAchievementPopUp achievementPopUp;
	public FGUIGeneralSettingsPanel fGUIGeneralSettingsPanel;
	public FGUIBasePanel keyboardInfoPanel;

	/// <summary>
	/// Shown behind panels that ask for it (handleBlackPanel) while at least one of them is open.
	/// </summary>
	public FGUIBasePanel backgroundPanel;

	/// <summary>
	/// Select panels shared by the settings tabs, which re-parent them under themselves.
	/// </summary>
	public GameObject vehicleSelectPanel;
	public GameObject gameModeSelectPanel;

	public FGUIButtonPrototypeInfo[] buttonPrototypes;

	/// <summary>
	/// True when a panel that hides the other GUI opens, false when it closes (FGUIOtherGUIHandler).
	/// </summary>
	public event Action<bool> onOtherGUIHide;

	List<FGUIBasePanel> viewCounter = new List<FGUIBasePanel>();

	FNews shownNews;
	int newsShown;

	//unity---------------------------------------------------------
	public override void Awake()
	{
		// A second persistent GUI (the loader scene opened again) removes itself.
		if(MainController.persistantGUI != null && MainController.persistantGUI != this)
		{
			Destroy(gameObject);
			return;
		}

		base.Awake();

		MainController.persistantGUI = this;
		DontDestroyOnLoad(gameObject);
	}

	public override void Start()
	{
		if(MainController.persistantGUI != this) return;

		base.Start();
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		onOtherGUIHide = null;

		if(MainController.persistantGUI == this) MainController.persistantGUI = null;
	}

	//accept window-------------------------------------------------
	// The delegate receives YN as int: 1 accept, 0 cancel, 2 the other button.
	public void ShowAcceptWindow(FGUIWindowDelegate del, string title, string text)
	{
		acceptWindow.Show(del, title, text);
	}

	public void ShowAcceptWindow(FGUIWindowDelegate del, string title, string text, bool hideCancelButton, string otherText = null)
	{
		acceptWindow.Show(del, title, text, hideCancelButton, otherText);
	}

	public void ShowAcceptWindow(FGUIWindowDelegate del, string title, string text, string buttonTxt)
	{
		acceptWindow.Show(del, title, text, false, null, buttonTxt);
	}

	public void ShowAcceptWindow(FGUIWindowDelegate del, string title, string text, string otherText, string buttonTxt, string cancelButtonText = "Cancel")
	{
		acceptWindow.Show(del, title, text, false, otherText, buttonTxt, cancelButtonText);
	}

	public void ShowAcceptWindow(string title, string text, bool hideCancelButton = false)
	{
		acceptWindow.Show(null, title, text, hideCancelButton);
	}

	/// <summary>
	/// A window without a callback has only its one button.
	/// </summary>
	public void ShowAcceptWindow(string title, string text, string buttonTxt, FGUIWindowDelegate del = null)
	{
		acceptWindow.Show(del, title, text, del == null, null, buttonTxt);
	}

	//status panel--------------------------------------------------
	public void ShowStatusPanel(string content, bool showAbort = false, Action<bool> abortCallback = null)
	{
		statusDisplayPanel.ShowPanel(content, showAbort, null, abortCallback);
	}

	/// <summary>
	/// A final message with one button (no loading animation); the callback runs when it is pressed.
	/// </summary>
	public void ShowStatusPanel(string content, string buttonText, Action<bool> buttonCallback)
	{
		statusDisplayPanel.ShowPanel(content, true, buttonText, buttonCallback, true);
	}

	public void ShowStatusPanelForTime(string content, float time)
	{
		statusDisplayPanel.ShowPanelForTime(content, time);
	}

	public void HideStatusPanel()
	{
		statusDisplayPanel.HidePanel();
	}

	/// <summary>
	/// Shows the closing text and hides after the given seconds.
	/// </summary>
	public void HideStatusPanel(string hideText, float time)
	{
		statusDisplayPanel.HidePanel(hideText, time);
	}

	//text field----------------------------------------------------
	/// <summary>
	/// The callback gets true and the text for OK, false for Cancel; the placeholder is put in as text.
	/// </summary>
	public void ShowTextFieldPanel(string title, string textFieldName, string cancelButtonText, string acceptButtonText,
	                               Action<bool, string> callback, string placeholder = "", bool hideCancelButton = false)
	{
		textFieldPanel.ShowPanel(title, textFieldName, cancelButtonText, acceptButtonText, callback, placeholder, hideCancelButton);
	}

	public void HideTextFieldPanel()
	{
		textFieldPanel.HidePanel();
	}

	//loading and logo----------------------------------------------
	public void ShowLoadingScreen()
	{
		if(generalLoadingScreen != null) generalLoadingScreen.ShowPanel();
	}

	public void HideLoadingScreen()
	{
		if(generalLoadingScreen != null) generalLoadingScreen.HidePanel();
	}

	public void HideLogoScreen()
	{
		if(logoScreen != null) logoScreen.HidePanel();
	}

	public void ToggleKeyboardInfoPanel()
	{
		if(keyboardInfoPanel != null) keyboardInfoPanel.Toggle();
	}

	//account-------------------------------------------------------
	public void ShowAccountPanel()
	{
		accountPanel.ShowPanel();
	}

	public void ShowLoginPanel(List<string> ids, string lastUserId, bool offline, LorsaVex.Error error = LorsaVex.Error.OperationSuccess)
	{
		loginPanel.ShowPanel(ids, lastUserId, offline, error);
	}

	public void ShowFirstLoginPanel()
	{
		firstLoginPanel.ShowPanel();
	}

	public void ShowFastRegisterPanel(bool offline)
	{
		loginPanel.ShowFastRegisterPanel(offline);
	}

	/// <summary>
	/// Asks the account password and links the account to the social platform with it.
	/// </summary>
	public void ShowLinkAccountPanel()
	{
		string platform = FSocialPlatform.ActiveSocialPlatform ? FSocialPlatform.ActiveSocialPlatform.HumanReadableName : "social platform";

		ShowTextFieldPanel("Link to " + platform, "Password", "Cancel", "Link", LinkAccountCallback);
	}

	void LinkAccountCallback(bool accepted, string password)
	{
		if(!accepted) return;

		if(string.IsNullOrEmpty(password))
		{
			ShowAcceptWindow(LinkAccountRetry, "Link Account", "Please insert your account password.", true);
			return;
		}

		FLoginManager.instance.LinkActualAccountToSocialPlatform(password);
	}

	void LinkAccountRetry(int vl)
	{
		ShowLinkAccountPanel();
	}

	//scores and achievements---------------------------------------
	public void ShowScoreboardPanel(string gameModeName, List<FGameModeStat> stats)
	{
		scoreboardPanel.Display(gameModeName, stats);
	}

	public void ShowAchievementPanel()
	{
		achievementPanel.Display();
	}

	//store and news------------------------------------------------
	/// <summary>
	/// Asks to confirm the purchase of the item; the store's delegate gets 1 for Buy.
	/// </summary>
	public void ShowPurchasePanel(FGUIWindowDelegate del, FInAppInfo item)
	{
		string text = item.description;

		if(!string.IsNullOrEmpty(item.localizedPrice))
			text += "\n" + item.localizedPrice + " " + item.localizedCurrencySymbol;

		acceptWindow.Show(del, item.name, text, false, null, "Buy");
	}

	/// <summary>
	/// Shows the news in turn (lowest order first), one more at each call, round again after the
	/// last; a news with a link offers to open it, and its image is cached on the device.
	/// </summary>
	public void ShowNewsPanel()
	{
		if(FGameDB.sharedDB == null || FGameDB.sharedDB.newsList == null || FGameDB.sharedDB.newsList.Count == 0) return;

		List<FNews> news = FGameDB.sharedDB.newsList.FindAll(n => n != null);
		if(news.Count == 0) return;

		news.Sort((a, b) => a.order.CompareTo(b.order));
		shownNews = news[newsShown++ % news.Count];

		if(!string.IsNullOrEmpty(shownNews.imageUrl) && (string.IsNullOrEmpty(shownNews.localImagePath) || !System.IO.File.Exists(shownNews.localImagePath)))
			StartCoroutine(CacheNewsImage(shownNews));

		bool hasLink = shownNews.linkType == FNewsLinkType.Url && !string.IsNullOrEmpty(shownNews.externalUrl);

		if(hasLink)
			acceptWindow.Show(NewsWindowResult, shownNews.title, shownNews.mainContent, false, null,
			                  string.IsNullOrEmpty(shownNews.buttonText) ? "Open" : shownNews.buttonText, "Close");
		else
			acceptWindow.Show(null, shownNews.title, shownNews.mainContent, true, null, "Ok");
	}

	/// <summary>
	/// Downloads the news' image, saves it beside the game's data and keeps its path with the news.
	/// </summary>
	IEnumerator CacheNewsImage(FNews news)
	{
		using(WWW www = new WWW(news.imageUrl))
		{
			yield return www;

			if(!string.IsNullOrEmpty(www.error)) yield break;

			news.SaveImage(www.texture);
			FGameDB.sharedDB.SaveNews();
		}
	}

	void NewsWindowResult(int vl)
	{
		if(vl == (int)YN.yes && shownNews != null) Application.OpenURL(shownNews.externalUrl);
	}

	//settings------------------------------------------------------
	public void ShowGeneralSettingsPanel()
	{
		fGUIGeneralSettingsPanel.ShowCustomPanel(true, true, true, true, true, true);
	}

	public void ShowGeneralSettingsCustomPanel(bool audioEnable, bool videoEnable, bool controlsEnable, bool vehicleEnable, bool scenarioEnable, bool difficultyEnable)
	{
		fGUIGeneralSettingsPanel.ShowCustomPanel(audioEnable, videoEnable, controlsEnable, vehicleEnable, scenarioEnable, difficultyEnable);
	}

	/// <summary>
	/// Opens all the sections with the given one in front.
	/// </summary>
	public void ShowGeneralSettingsCustomPanel(GeneralSettingsSubPanel panelToShow)
	{
		fGUIGeneralSettingsPanel._panelToShowWhenOpen = panelToShow;
		fGUIGeneralSettingsPanel.ShowCustomPanel(true, true, true, true, true, true);
	}

	public void HideGeneralSettingsPanel()
	{
		if(fGUIGeneralSettingsPanel != null) fGUIGeneralSettingsPanel.HidePanel();
	}

	public GameObject GetVehicleSelectPanel()
	{
		return vehicleSelectPanel;
	}

	public GameObject GetGameModeSelectPanel()
	{
		return gameModeSelectPanel;
	}

	public FGUIButtonPrototypeInfo GeButtonPrototype(FGUIButtonPrototypeType type)
	{
		if(buttonPrototypes != null)
		{
			for(int i = 0; i < buttonPrototypes.Length; i++)
			{
				if(buttonPrototypes[i] != null && buttonPrototypes[i].type == type) return buttonPrototypes[i];
			}
		}
		return null;
	}

	//other GUI hide and background---------------------------------
	public void OnOtherGUIHide(bool st)
	{
		if(onOtherGUIHide != null) onOtherGUIHide(st);
	}

	public void AddViewCounter(FGUIBasePanel panel)
	{
		if(!viewCounter.Contains(panel)) viewCounter.Add(panel);

		UpdateBackground();
	}

	public void RemoveViewCounter(FGUIBasePanel panel)
	{
		viewCounter.Remove(panel);

		UpdateBackground();
	}

	void UpdateBackground()
	{
		viewCounter.RemoveAll(p => p == null);

		if(backgroundPanel != null) backgroundPanel.Toggle(viewCounter.Count > 0);
	}
}
