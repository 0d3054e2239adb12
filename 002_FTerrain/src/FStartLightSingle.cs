/*
 * Holds the glass and light-effect renderers of one start light and swaps their materials,
 * skipping null arrays and null entries.
 */
using UnityEngine;
using System;

[Serializable]
public class FStartLightSingle
{
	public Renderer[] glassRenderer;
	public Renderer[] lightEffectRenderer;
	
	public void SetGlassMaterial(Material gl)
	{
		if (glassRenderer != null && glassRenderer.Length > 0) {
			for(int i = 0; i < glassRenderer.Length; i++)
			{
				if(glassRenderer[i] != null)
				{
					// Assigning sharedMaterial sets the material without creating a per-renderer
					// copy.
					glassRenderer[i].sharedMaterial = gl;
				}
			}
		}
	}
	
	public void SetLightEffectMaterial(Material gl)
	{
		if (lightEffectRenderer != null && lightEffectRenderer.Length > 0) {
			for(int i = 0; i < lightEffectRenderer.Length; i++)
			{
				if(lightEffectRenderer[i] != null)
				{
					lightEffectRenderer[i].sharedMaterial = gl;
				}
			}
		}
	}
	
}
