using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The persistent GUI's achievement pop-up, and the settings' entries: the video tab's step
	/// buttons (each sends its FGUIVideoSettings handler), the difficulty tab's info for a
	/// helicopter, the start location panel of the scenario tab, and the range of the sliders whose
	/// values are fractions of 1.
	/// </summary>
	public static partial class PersistentGuiBuilder
	{
		static FGUIAchievementPopUp AchievementPopUp(Transform ui)
		{
			FGUIAchievementPopUp popUp = Panel<FGUIAchievementPopUp>("AchievementPopUp", ui);
			popUp.icon = Control<dfTextureSprite>("Icon", popUp.transform, true);
			popUp.label = Control<dfLabel>("Text", popUp.transform, true);
			return popUp;
		}

		/// <summary>
		/// A button on each side of each quality value and of the scenario detail: one step down,
		/// one step up.
		/// </summary>
		static void VideoStepButtons(FGUIVideoSettings video)
		{
			Transform t = video.transform;
			GameObject go = video.gameObject;
			video.masterTextureLimit_decrementButton = Button("TextureDecrement", t, go, "DecrementMasterTextureLimit");
			video.masterTextureLimit_incrementButton = Button("TextureIncrement", t, go, "IncrementMasterTextureLimit");
			video.anisotropicFiltering_decrementButton = Button("AnisotropicDecrement", t, go, "DecrementAnisotropicFiltering");
			video.anisotropicFiltering_incrementButton = Button("AnisotropicIncrement", t, go, "IncrementAnisotropicFiltering");
			video.antiAliasing_decrementButton = Button("AntiAliasingDecrement", t, go, "DecrementAntiAliasing");
			video.antiAliasing_incrementButton = Button("AntiAliasingIncrement", t, go, "IncrementAntiAliasing");
			video.shadowProjection_decrementButton = Button("ShadowProjectionDecrement", t, go, "DecrementShadowProjection");
			video.shadowProjection_incrementButton = Button("ShadowProjectionIncrement", t, go, "IncrementShadowProjection");
			video.shadowCascade_decrementButton = Button("ShadowCascadeDecrement", t, go, "DecrementShadowCascade");
			video.shadowCascade_incrementButton = Button("ShadowCascadeIncrement", t, go, "IncrementShadowCascade");
			video.blendWeights_decrementButton = Button("BlendWeightsDecrement", t, go, "DecrementBlendWeights");
			video.blendWeights_incrementButton = Button("BlendWeightsIncrement", t, go, "IncrementBlendWeights");
			video.vSync_decrementButton = Button("VSyncDecrement", t, go, "DecrementVSync");
			video.vSync_incrementButton = Button("VSyncIncrement", t, go, "IncrementVSync");
			Button("ScenarioDetailDecrement", t, go, "ScenarioDetailDecrease");
			Button("ScenarioDetailIncrement", t, go, "ScenarioDetailIncrease");
		}

		/// <summary>
		/// The difficulty tab's info for a helicopter: three boxes on its helicopter panel, each
		/// with the title and text its entry gives for the difficulty chosen (the stabilizer's
		/// attitude hold and speed damping; the throttle is the same in each).
		/// </summary>
		static void HeliDifficultyInfo(FGUISettings_Difficulty difficulty)
		{
			Transform heli = difficulty.heliDifficultyPanel.transform;
			difficulty.stabInfoDisplay = InfoDisplay("StabInfo", heli);
			difficulty.inertiaInfoDisplay = InfoDisplay("InertiaInfo", heli);
			difficulty.throttleInfoDisplay = InfoDisplay("ThrottleInfo", heli);
			difficulty.difficultyDisplayInfos = new DGUIDiffDispInfo[]
			{
				DifficultyInfo(FDifficultyMode.Beginner, "Full: it levels itself when the sticks are centred", "Strong: it slows down and stops climbing by itself"),
				DifficultyInfo(FDifficultyMode.Medium, "Strong: it levels itself slowly", "Light: it slows down a little by itself"),
				DifficultyInfo(FDifficultyMode.Advanced, "Light: it levels itself a little", "Off: it keeps its speed"),
				DifficultyInfo(FDifficultyMode.Pro, "Off: it keeps the attitude the sticks give it", "Off: it keeps its speed"),
			};
		}

		/// <summary>
		/// The difficulty tab's info for a plane: on its plane panel a panel for each difficulty (the
		/// tab shows the chosen one) with two boxes telling what it sets on the plane's stabilizer: how
		/// much of the sticks reaches the plane, and the share of the correction that brings the wings
		/// and the nose back to level and stops a turn on an axis whose stick is centred.
		/// </summary>
		static void PlaneDifficultyInfo(FGUISettings_Difficulty difficulty)
		{
			string[,] info =
			{
				{ "Soft: the sticks give 60% of their throw", "Full: with a stick centred it corrects that axis at full strength" },
				{ "Eased: the sticks give 80% of their throw", "Eased: with a stick centred it corrects that axis at 60% strength" },
				{ "Full: the sticks give all of their throw", "Light: with a stick centred it corrects that axis at 30% strength" },
				{ "Full: the sticks give all of their throw", "Off: it makes no correction" },
			};
			difficulty.planeDifficultyModeDisplays = new dfPanel[info.GetLength(0)];
			for (int i = 0; i < info.GetLength(0); i++)
			{
				dfPanel mode = Control<dfPanel>(((FDifficultyMode)i).ToString(), difficulty.planeDifficultyPanel.transform);
				InfoDisplay("SticksInfo", mode.transform).UpdateDisp("Stick response", info[i, 0]);
				InfoDisplay("LevellingInfo", mode.transform).UpdateDisp("Self-levelling", info[i, 1]);
				difficulty.planeDifficultyModeDisplays[i] = mode;
			}
		}

		static FGUIDifficultySettingDisp InfoDisplay(string name, Transform parent)
		{
			FGUIDifficultySettingDisp display = Add<FGUIDifficultySettingDisp>(Control<dfPanel>(name, parent, true).gameObject);
			Controls(display);
			return display;
		}

		static DGUIDiffDispInfo DifficultyInfo(FDifficultyMode mode, string attitude, string speed)
		{
			return Data.New<DGUIDiffDispInfo>(d =>
			{
				d.diff = mode;
				d.throttleInfo = new[] { "Throttle", "The stick sets the rotor's power" };
				d.rotInfo = new[] { "Attitude hold", attitude };
				d.inertiaInfo = new[] { "Speed damping", speed };
			});
		}

		/// <summary>
		/// The scenario tab's start location panel: the home's name, the arrows going round the
		/// homes the pilot may start from and the button that moves there. It wakes with the GUI, as a
		/// panel of a loaded scene does; the tab turns it off where the level allows no home change.
		/// </summary>
		static void StartLocation(FGUISettings_Scenario scenario)
		{
			FGUIStartLocationPanel start = Panel<FGUIStartLocationPanel>("StartLocationPanel", scenario.transform);
			start.actualHomeNameDisplay = Control<dfLabel>("HomeName", start.transform, true);
			start.nextButton = Button("NextButton", start.transform, start.gameObject, "NextInList");
			start.prevButton = Button("PrevButton", start.transform, start.gameObject, "PreviousInList");
			start.goButton = Button("GoButton", start.transform, start.gameObject, "GoToActualHome");
			scenario.startLocationPanel = start;
		}

		/// <summary>
		/// A slider from 0 to 1 in hundredths (a joystick's dead zone, the camera's zoom).
		/// </summary>
		static void Fraction(dfSlider slider)
		{
			slider.MaxValue = 1f;
			slider.StepSize = 0.01f;
		}
	}
}
