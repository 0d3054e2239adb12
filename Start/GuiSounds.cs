using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The GUI sounds (GuiSoundController, kept with the managers): a blank clip for each name the
	/// game plays them by: the buttons' click, the consoles' message sound, the lobby's chat, join,
	/// leave and countdown, the pause menu's network countdown, the lock alarm, the weapon switch,
	/// the vehicle's switching on and off, a hit on an enemy, the repair, the cargo's delivery and
	/// miss, the out-of-scenario static (looping until the warning goes) and the comic bubble's
	/// sounds.
	/// </summary>
	public static partial class LoaderSceneBuilder
	{
		public const string ButtonClick = "ButtonClick";
		public const string VehicleOn = "VehicleOn";
		public const string VehicleOff = "VehicleOff";
		public const string OutOfScenarioStatic = "OutOfScenarioStatic";

		static readonly string[] GuiSoundNames =
		{
			ButtonClick, "ConsoleSound", "ChatFx", "JoinFx3", "LeaveFx", "CntFx", "CntFX", "LockAlarm", "WeaponSwitch",
			VehicleOn, VehicleOff, "EnemyHitSound2", "Repair", "DeliverySuccess", "DeliveryFail", "Gui13", "Gui16", "x",
		};

		static void GuiSounds(Transform managers)
		{
			Make<GuiSoundController>("GuiSounds", managers, g =>
			{
				g.sounds = new FSound[GuiSoundNames.Length + 1];
				for (int i = 0; i < GuiSoundNames.Length; i++)
				{
					g.sounds[i] = new FSound { name = GuiSoundNames[i], clip = AudioClip.Create(GuiSoundNames[i], 11025, 1, 44100, false) };
				}
				g.sounds[GuiSoundNames.Length] = new FSound { name = OutOfScenarioStatic, clip = AudioClip.Create(OutOfScenarioStatic, 44100, 1, 44100, false), loop = true };
			});
		}
	}
}
