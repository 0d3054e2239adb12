using UnityEngine;

/// <summary>
/// The sign of an airstrip (FVehicleHomeLandingStrip.airstripSign): shows its target marks while the
/// strip is a game mode's target, and takes one of its colours (0: the local player's spawn strip,
/// 1: the other teams' strips in the combat modes).
/// </summary>
public class FAirstripSign : MonoBehaviour
{
	public GameObject[] targetModeObjects;

	public Renderer[] coloredRenderers;
	public Color[] colors;

	public void ToggleTargetMode(bool st)
	{
		if(targetModeObjects == null)
			return;

		for(int i = 0; i < targetModeObjects.Length; i++)
		{
			if(targetModeObjects[i] != null)
				targetModeObjects[i].SetActive(st);
		}
	}

	public void SetColor(int id)
	{
		if(colors == null || id < 0 || id >= colors.Length || coloredRenderers == null)
			return;

		for(int i = 0; i < coloredRenderers.Length; i++)
		{
			if(coloredRenderers[i] != null)
				coloredRenderers[i].material.color = colors[id];
		}
	}
}
