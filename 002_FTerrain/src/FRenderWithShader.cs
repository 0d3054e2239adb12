/*
 * While enabled, the attached camera draws every object with replacementShader (no tag filter);
 * disabling restores normal rendering.
 */
using UnityEngine;

public class FRenderWithShader : MonoBehaviour
{
	public Shader replacementShader;
	void OnEnable()
	{
		if (this.replacementShader != null)
		{
			this.camera.SetReplacementShader(this.replacementShader, null);
		}
	}
	
	void OnDisable()
	{
		this.camera.ResetReplacementShader();
	}
}
