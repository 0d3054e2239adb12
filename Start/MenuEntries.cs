using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The menu's entries to the panels beside the rcp flow: the account button (top left), the
	/// first panel's camera zoom on its two posters, the game mode panel's leaderboard poster, the
	/// web ad banner (FWebAdController on its dfWebSprite), the scenario select panel opened from
	/// the scenario panel, and the showroom opened from the vehicle panel, with the livery panel of
	/// its colour selector.
	/// </summary>
	public static partial class MenuSceneBuilder
	{
		public const int PosterScoreLines = 5;

		static void Entries(Transform ui, FGameGUIControllerMenu_rcp menu, FGameGUI_Menu_FirstPanel first, FGameGUI_Menu_ItemSelect_rcp scenario,
			FGameGUI_Menu_GameModeSelect_rcp mode, FGameGUI_Menu_ItemSelect_rcp vehicle, FGUIMenuVehicleSelectPanel showroom, FMenuCameraTargetInfo spot)
		{
			AccountButton(ui);
			CameraZoom(first, spot);
			mode.scoreboardPoster = ScoreboardPoster(mode.transform);
			WebAd(ui, menu);
			ScenarioSelectEntry(ui, menu, scenario, mode, spot);
			ShowroomEntry(menu, vehicle, showroom);
		}

		/// <summary>
		/// The account button with the user's name and connection icon; it shows once a user is
		/// logged in and opens the account panel.
		/// </summary>
		static void AccountButton(Transform ui)
		{
			FGUIAccountButtonPanel account = Panel<FGUIAccountButtonPanel>("AccountButtonPanel", ui);
			account.userNameField = Control<dfLabel>("UserName", account.transform, true);
			account.userIcon = Control<dfSprite>("UserIcon", account.transform, true);
			Button("AccountButton", account.transform, account.gameObject, "ShowAccount");
		}

		/// <summary>
		/// Two spots the camera zooms to from the first panel (the second is the complete edition's
		/// poster, where the poster's button shows), each with its zoom button.
		/// </summary>
		static void CameraZoom(FGameGUI_Menu_FirstPanel first, FMenuCameraTargetInfo spot)
		{
			spot.zoomInPositions = new Transform[2];
			for (int i = 0; i < spot.zoomInPositions.Length; i++)
			{
				spot.zoomInPositions[i] = Obj("ZoomSpot" + i).transform;
				spot.zoomInPositions[i].position = new Vector3(i == 0 ? -3f : 3f, 2f, -3f);
				ValueButton("ZoomButton" + i, first.transform, first.gameObject, "SetCameraZoom", i);
			}
			first.posterAd_Button.SetActive(false);
		}

		/// <summary>
		/// The leaderboard poster beside the game mode's poster: a line for each of the top scores.
		/// </summary>
		static FGameGUI_Menu_ULeaderboardPanel_rcp ScoreboardPoster(Transform parent)
		{
			FGameGUI_Menu_ULeaderboardPanel_rcp poster = Make<FGameGUI_Menu_ULeaderboardPanel_rcp>("LeaderboardPoster", parent);
			Add<dfPanel>(poster.gameObject);
			poster.titleLabel = Control<dfLabel>("Title", poster.transform, true);
			poster.emptyMessage = Control<dfLabel>("Empty", poster.transform);
			poster.scoreLines = new dfLabel[PosterScoreLines];
			for (int i = 0; i < PosterScoreLines; i++)
			{
				poster.scoreLines[i] = Control<dfLabel>("Line" + i, poster.transform, true);
			}
			return poster;
		}

		/// <summary>
		/// The web banner: it shows the server's ad image once loaded (or after the timeout) and a
		/// click opens the ad's link.
		/// </summary>
		static void WebAd(Transform ui, FGameGUIControllerMenu_rcp menu)
		{
			dfWebSprite banner = Control<dfWebSprite>("AdBanner", ui);
			Add<FWebAdController>(banner.gameObject, a =>
			{
				a.adSprite = banner;
				a.guiController = menu;
				a.timeoutTime = 10f;
			});
			menu.adBanner = banner;
		}

		/// <summary>
		/// The scenario panel's button to the series' scenario select panel, which shows each
		/// scenario's poster on its image; its Next goes on to the game modes of the scenario shown.
		/// </summary>
		static void ScenarioSelectEntry(Transform ui, FGameGUIControllerMenu_rcp menu, FGameGUI_Menu_ItemSelect_rcp scenario, FGameGUI_Menu_GameModeSelect_rcp mode, FMenuCameraTargetInfo spot)
		{
			FGUIMenuScenarioSelectionPanel select = SelectPanel<FGUIMenuScenarioSelectionPanel>("ScenarioSelectPanel", ui, menu, FGameDataType.Scenario, spot);
			select.scenarioDisplay = Make<UnityEngine.UI.RawImage>("ScenarioDisplay", select.transform);
			select.nextPanel = mode;
			InPlaceOf(select, scenario, menu, "ScenarioSelectButton");
		}

		/// <summary>
		/// The vehicle panel's showroom button: the showroom's Next goes on to Play. Its colour
		/// selector shows the livery panel for a vehicle that has liveries, whose name label is empty
		/// until a livery is selected.
		/// </summary>
		static void ShowroomEntry(FGameGUIControllerMenu_rcp menu, FGameGUI_Menu_ItemSelect_rcp vehicle, FGUIMenuVehicleSelectPanel showroom)
		{
			InPlaceOf(showroom, vehicle, menu, "ShowroomButton");

			FGUILiverySelectPanel livery = Panel<FGUILiverySelectPanel>("LiveryPanel", showroom.colorSelector.transform, l => l.gmPanel = showroom);
			livery.liveryNameLabel = EmptyLabel("LiveryName", livery.transform);
			livery.nextLiveryButton = Button("NextLiveryButton", livery.transform, livery.gameObject, "NextLivery");
			livery.prevLiveryButton = Button("PrevLiveryButton", livery.transform, livery.gameObject, "PrevLivery");
			showroom.colorSelector.liveryPanel = livery;
		}

		/// <summary>
		/// A series' panel opened by a button on an rcp panel: it takes that panel's place (and the
		/// general buttons') until its Next goes on or its Back returns there.
		/// </summary>
		static void InPlaceOf(FGUIBasePanel panel, FGUIBasePanel rcpPanel, FGameGUIControllerMenu_rcp menu, string button)
		{
			Button(button, rcpPanel.transform, panel.gameObject, "ShowPanel");
			panel.onShowMessages.messages = new FGeneralObjMessage[] { new FGeneralObjMessage { tgtObj = rcpPanel.gameObject, message = "HidePanel", ready = true } };
			panel.toDisableOnShow = new dfControl[] { menu.generalButtonsBar };
			panel.prevPanel = rcpPanel;
			Button("BackButton", panel.transform, panel.gameObject, "Prev");
		}
	}
}
