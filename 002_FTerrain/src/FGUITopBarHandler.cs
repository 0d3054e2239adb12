using UnityEngine;

/// <summary>
/// The HUD top bar (FGameGUIControllerRC.topBar).
/// </summary>
public class FGUITopBarHandler : MonoBehaviour
{
}
