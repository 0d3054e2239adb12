using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The HUD's race and addon parts and the data on its pause and end panels: the race's live
	/// ranking (three lines, hidden until its own toggle shows it), the addon buttons on each side of
	/// the game panel (the addon trigger and the aim mode, shown for the vehicle's addon), the addon
	/// display, the LED bars of the engine's power and the height limit, the channel buttons (CH5
	/// and CH6, shown with the vehicle's descriptions of them), the end
	/// panel's player info on both pages and its game mode info (a row for each player, a button for
	/// each score with a leaderboard), and the pause menu's game data lines (the scene's) and
	/// global record. A label the game writes later starts empty.
	/// </summary>
	public static partial class GameSceneBuilder
	{
		static void HudPanels(FGameGUIControllerRC hud)
		{
			Transform game = hud.gameGUIMainPanel.transform;
			hud.liveRanking = LiveRanking(game);
			hud.addonManagers = new FGUIAddonButtonManager[] { AddonButtons("LeftAddonButtons", game, true), AddonButtons("RightAddonButtons", game, false) };
			hud.addonDisplay = AddonDisplay(game);
			hud.rpmsLedBar = LedBar("RpmBar", game);
			hud.heightLimitDisplay = LedBar("HeightLimitBar", game);
			hud.channelButtons = new FGUIButton[] { ChannelButton(InputId.CH5, game), ChannelButton(InputId.CH6, game) };
			EndPanelStats(hud.gameEndPanel);
			PauseMenuData(hud.pauseMenu);
		}

		/// <summary>
		/// The live ranking, hidden: the racer ahead, the pilot and the racer behind, each with rank,
		/// name and gap.
		/// </summary>
		static FGUIRaceLiveRanking LiveRanking(Transform game)
		{
			FGUIRaceLiveRanking ranking = Add<FGUIRaceLiveRanking>(Control<dfPanel>("LiveRanking", game).gameObject);
			ranking.lines = new FGUIRaceLiveRanking_line[3];
			for (int i = 0; i < 3; i++)
			{
				ranking.lines[i] = Make<FGUIRaceLiveRanking_line>("Line" + i, ranking.transform, l =>
				{
					l.rank = EmptyLabel("Rank", l.transform);
					l.playerName = EmptyLabel("Name", l.transform);
					l.gap = EmptyLabel("Gap", l.transform);
				});
			}
			return ranking;
		}

		/// <summary>
		/// The addon buttons of one side: the addon trigger and the aim mode, each pressing its
		/// input; hidden until the vehicle's addon comes on.
		/// </summary>
		static FGUIAddonButtonManager AddonButtons(string name, Transform game, bool left)
		{
			FGUIAddonButtonManager manager = Make<FGUIAddonButtonManager>(name, game, m => m.isLeft = left);
			manager.addonTriggerButton = InputButton("AddonTriggerButton", manager.transform, InputId.AddonTrigger);
			manager.aimModeButton = InputButton("AimModeButton", manager.transform, InputId.AimMode);
			return manager;
		}

		/// <summary>
		/// The addon display: the vehicle's addon (its icon) and a label (its ammo), hidden until an
		/// addon comes on.
		/// </summary>
		static FGUIAddonDisplay AddonDisplay(Transform game)
		{
			dfPanel panel = Control<dfPanel>("AddonDisplay", game);
			return Add<FGUIAddonDisplay>(panel.gameObject, d =>
			{
				d.control = panel;
				d.icon = Control<dfSprite>("Icon", panel.transform, true);
				d.label = EmptyLabel("Ammo", panel.transform);
			});
		}

		/// <summary>
		/// A bar of ten LEDs (the engine's power, the height limit), all off until its value comes.
		/// </summary>
		static FGUILedBarIndicator LedBar(string name, Transform game)
		{
			FGUILedBarIndicator bar = Add<FGUILedBarIndicator>(Control<dfPanel>(name, game, true).gameObject);
			bar.leds = new dfSprite[10];
			for (int i = 0; i < bar.leds.Length; i++)
			{
				bar.leds[i] = Control<dfSprite>("Led" + i, bar.transform);
			}
			return bar;
		}

		/// <summary>
		/// A channel's button (pressing its input), with the label the vehicle's description of the
		/// channel goes in; hidden until a vehicle describes the channel.
		/// </summary>
		static FGUIButton ChannelButton(InputId input, Transform game)
		{
			FGUIButton b = InputButton(input + "Button", game, input);
			b.label = EmptyLabel("Label", b.transform);
			return b;
		}

		static FGUIButton InputButton(string name, Transform parent, InputId input)
		{
			dfButton button = Control<dfButton>(name, parent, true);
			FGUIButton b = Add<FGUIButton>(button.gameObject, f => { f.isInputButton = true; f.inputId = input; });
			button.gameObject.SetActive(false);
			return b;
		}

		/// <summary>
		/// The end panel's player info (name, best lap, total time, speeds and rank) on its first and
		/// second pages, and its game mode info on the second; the stats' title, which the game
		/// writes for other players' stats, starts empty.
		/// </summary>
		static void EndPanelStats(FGUIGameEndPanel end)
		{
			end.scrollPanelTitleDisp.Text = string.Empty;
			end.firstPanelMainScoreDisp.Text = string.Empty;
			end.firstPanel_playerInfoDisplay = PlayerInfo(end.firstPanel.transform);
			Transform s = end.secondPanel.transform;
			end.playerInfoDisplay = PlayerInfo(s);

			FGUIGameModeInfoDisplay info = Add<FGUIGameModeInfoDisplay>(Control<dfPanel>("GameModeInfo", s, true).gameObject);
			info.scrollPanelTitleDisp = EmptyLabel("Title", info.transform);
			info.mainScrollPanel = Control<dfScrollPanel>("Players", info.transform, true);
			info.scoreSelector = Control<dfPanel>("ScoreSelector", info.transform, true);
			info.scoreSelectorFlowLayout = Add<dfPanelFlowLayout>(info.scoreSelector.gameObject);
			info.scoreSelectorButtonPrototype = Button("ScoreButton", info.transform, info.gameObject, "ChangeScoreDisplay").gameObject;
			info.scoreSelectorButtonPrototype.SetActive(false);
			dfPanel row = Control<dfPanel>("PlayerRow", info.transform, true);
			Add<FGUIGameModeStatDisplay>(row.gameObject, d =>
			{
				d.control = row;
				d.rankLabel = EmptyLabel("Rank", row.transform);
				d.nameLabel = EmptyLabel("Name", row.transform);
				d.valueLabel = EmptyLabel("Value", row.transform);
			});
			row.gameObject.SetActive(false);
			info.statDisplayPrototype = row.gameObject;
			end.gameModeInfoDisplay = info;
		}

		static FGUISinglePlayerInfo PlayerInfo(Transform parent)
		{
			FGUISinglePlayerInfo info = Add<FGUISinglePlayerInfo>(Control<dfPanel>("PlayerInfo", parent, true).gameObject);
			Transform t = info.transform;
			info.playerNameDisp = EmptyLabel("PlayerName", t);
			info.playerBestLapDisp = DataLine("BestLap", t);
			info.playerTotalTimeDisp = DataLine("TotalTime", t);
			info.playerMaxSpeedDisp = DataLine("MaxSpeed", t);
			info.playerAverageSpeedDisp = DataLine("AverageSpeed", t);
			info.playerRankDisp = DataLine("Rank", t);
			return info;
		}

		/// <summary>
		/// A line of a title and its data.
		/// </summary>
		static FGUISimpleDataDisplayLine DataLine(string name, Transform parent)
		{
			dfPanel line = Control<dfPanel>(name, parent, true);
			return Add<FGUISimpleDataDisplayLine>(line.gameObject, l =>
			{
				l.mainControl = line;
				l.title = EmptyLabel("Title", line.transform);
				l.data = EmptyLabel("Data", line.transform);
			});
		}

		/// <summary>
		/// The pause menu's game info: its title (the scene's name), the line it clones for each
		/// datum in its scroll panel, and the global record of the mode's main score.
		/// </summary>
		static void PauseMenuData(FGUIPauseMenu pause)
		{
			Transform p = pause.transform;
			pause.gameInfoTitle = EmptyLabel("GameInfoTitle", p);
			pause.gameInfoScrollPanel = Control<dfScrollPanel>("GameInfo", p, true);
			pause.gameDataLine_prototype = DataLine("GameDataLine", p);
			pause.gameDataLine_prototype.gameObject.SetActive(false);
			pause.globalRecord_disp = DataLine("GlobalRecord", p);
		}

		/// <summary>
		/// The game scene's data the pause menu lists: its size and its homes.
		/// </summary>
		static FSingleDataInfo[] SceneData()
		{
			return new FSingleDataInfo[]
			{
				new FSingleDataInfo("Size", "1 x 1 km"),
				new FSingleDataInfo("Homes", string.Join(", ", StartHome, Hangar, Helipad, Carrier, FarmStrip)),
			};
		}
	}
}
