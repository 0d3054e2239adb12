using UnityEngine;

/// <summary>
/// The in-game HUD panel (FGameGUIControllerRC.gameGUIMainPanel) with its layout groups, so a game
/// mode (the tutorials) can show, hide and lock them one by one.
/// </summary>
public class FGUI_GameGUIPanel : FGUIBasePanel
{
	public TouchJoystickArea leftStick;
	public TouchJoystickArea rightStick;

	public dfControl topLeft;
	public dfControl topRight;
	public dfControl bottomLeft;
	public dfControl bottomCenter;
	public dfControl bottomRight;
}
