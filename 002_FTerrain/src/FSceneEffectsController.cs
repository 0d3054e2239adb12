/*
 * Keeps ground particle effect definitions on a static scene-wide instance. Awake sets the
 * instance, and OnDestroy clears it only if it is still current. GetGroundParticleEffects returns
 * copies of the entries whose CheckPlatform passes, or null when none pass.
 */
using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// Scripted storage for world effects. Currently used only to hold groundParticleSystem settings
/// </summary>
public class FSceneEffectsController : MonoBehaviour {
	public FParticleEffectInfo[] groundParticleEffects;
	public static FSceneEffectsController current;
	protected virtual void Awake()
	{
		current = this;
	}
	
	protected virtual void OnDestroy()
	{
		// Clearing only when still current keeps a newer instance registered if an older one is
		// destroyed later.
		if(current == this)
			current = null;
	}
	
	public virtual FParticleEffectInfo[] GetGroundParticleEffects()
	{
		List<FParticleEffectInfo> cpy = new List<FParticleEffectInfo>();
		for(int i = 0; i < groundParticleEffects.Length; i++)
		{
			if(groundParticleEffects[i].CheckPlatform())
				cpy.Add(new FParticleEffectInfo(groundParticleEffects[i]));
		}
		if(cpy.Count > 0)
			return cpy.ToArray();
		return null;
	}
}
