using UnityEngine;

/// <summary>
/// Hit effect of the whole vehicle, for collisions no FVehicleCollider claims: shows hitEffect at
/// the contact for effectTime and emits particles in proportion to the impact speed.
/// </summary>
public class FGeneralHitEffect : MonoBehaviour
{
	public GameObject hitEffect;
	public ParticleEmitter hitEffectParticles;
	
	public float minHitMagnitude = 5f;
	public float minParticles = 6f;
	public float maxParticles = 20f;
	public float maxMag = 40f;
	public float effectTime = 0.8f;
	
	private bool hitEffectLock;
	
	void Start()
	{
		if(hitEffect != null)
		{
			hitEffect.SetActive(false);
		}
	}
	
	/// <summary>
	/// Hits below minHitMagnitude show nothing. Hits while the effect is on only move it and emit.
	/// </summary>
	public void ProcessHitEffect(float mag, Vector3 vel, Vector3 hitPosition)
	{
		if(hitEffect == null || mag < minHitMagnitude)
		{
			return;
		}
		
		hitEffect.transform.position = hitPosition;
		
		if(!hitEffectLock)
		{
			hitEffect.SetActive(true);
			hitEffectLock = true;
			Invoke("DisableHitEffect", effectTime);
		}
		
		if(hitEffectParticles != null)
		{
			float t = Mathf.Clamp(mag, 0, maxMag) / maxMag;
			hitEffectParticles.Emit(Mathf.RoundToInt(minParticles + (maxParticles - minParticles) * t));
		}
	}
	
	void DisableHitEffect()
	{
		hitEffectLock = false;
		if(hitEffect != null)
		{
			hitEffect.SetActive(false);
		}
	}
}
