using UnityEngine;

/// <summary>
/// Panel of the plane HUD (FGameGUIControllerRC_plane.inLimboPanel).
/// </summary>
public class FGUIInLimboPanel : FGUIBasePanel
{
}
