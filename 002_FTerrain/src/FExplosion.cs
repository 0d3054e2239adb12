using UnityEngine;

public class FExplosion : FDamagerBase {
	#region Environment
	
	protected LayerMask occluderMask;
	
	#endregion
	
	#region Effects
	
	public FGeneralSoundEmitter soundEmitter;
	public FSound explosionSound;
	
	#endregion
	
	#region Explosion Properties
	
	protected Rigidbody[] hitBodies;
	protected float[] hitModifier;
	protected Vector3[] hitPoint;
	protected int hittedBodyCount = 0;
	
	[Header("Explosion")]
	/// <summary>Damage over blast range
	/// 0 = no damage for far bodies
	/// 1 = full damage for far bodies
	/// </summary>
	public AnimationCurve damageOverRange = new AnimationCurve(new Keyframe(0.0f, 1.0f, 0.0f, 0.0f), new Keyframe(1.0f, 0.0f, -2.0f, 0.0f));
	public float upwardsModifier = 3.0f;
	public bool checkOccluders = true;
	public FLayerMaskType occluderMaskType = FLayerMaskType.DamageOccluders;
	
	public bool processBodiesOnce = true;
	public int maxHitBodies = 20;
	
	public LayerMask OccluderMask {get {return occluderMask;}}
	
	#endregion
	
	
	#region Initialization
	
	/// <summary>
	/// Applies default values to public fields.
	/// </summary>
	protected override void DamagerReset () {
		base.DamagerReset();
		
		damage.type = FDamageType.Explosion;
		
		power = 0.0f;
		range = 50.0f;
		
		damageOverRange = new AnimationCurve (new Keyframe(0.0f, 1.0f, 0.0f, 0.0f), new Keyframe(1.0f, 0.0f, -2.0f, 0.0f));
	}
	
	public override void PrototypeSetup()
	{
		base.PrototypeSetup();
		occluderMask = FLayerMask.GetMask(occluderMaskType);
	}
	
	protected override void FinishSetup()
	{
		base.FinishSetup();
		
		if(processBodiesOnce)
		{
			// Buffers are allocated only once and sized from maxHitBodies at setup. Changing
			// maxHitBodies later won't resize them.
			if(hitBodies == null) {hitBodies = new Rigidbody[maxHitBodies];}
			if(hitModifier == null) {hitModifier = new float[maxHitBodies];}
			if(hitPoint == null) {hitPoint = new Vector3[maxHitBodies];}
		}
	}
	#endregion
	
	#region Start
	
	protected override void Ready ()
	{
		base.Ready();
		
		occluderMask = FLayerMask.GetMask(occluderMaskType);
		
		Detonate();
	}
	#endregion
	
	/// <summary>
	/// Only the network-local instance applies damage and force. Every instance plays the sound.
	/// </summary>
	public void Detonate()
	{
		if(IsNetworkLocal)
		{
			Internal_Detonate();
		}
		
		if(explosionSound != null && explosionSound.clip != null)
		{
			FMainAudioController.PlayClipAtPositionWithCustomProperties(new AudioSourceProps(explosionSound, _transform.position, FAudioLayer.Effects));
		}
		else if(soundEmitter != null)
		{
			soundEmitter.Play();
		}
	}
	
	protected virtual bool Internal_Detonate()
	{
		if(range > 0.0f)
		{
			Vector3 explosionPosition = _transform.position;
			Collider[] colliders = Physics.OverlapSphere(explosionPosition, range, hitMask.value);
			
			if(colliders != null && colliders.Length > 0)
			{
				Collider col = null;
				Rigidbody body = null;
				
				hittedBodyCount = 0;
				
				for(int i = 0; i < colliders.Length; i ++)
				{
					col = colliders[i];
					if(col == null || col.isTrigger)
					{
						continue;
					}
					
					Vector3 closestPoint = col.ClosestPointOnBounds(explosionPosition);
					
					// A body counts as covered if either linecast hits an occluder. Casting in
					// both directions catches surfaces that a one-way cast would miss from the far
					// side; a hit within 10 cm of the blast is the surface it went off on and does
					// not cover.
					RaycastHit occluderHit;
					if(checkOccluders
						&& (Physics.Linecast(explosionPosition, closestPoint, occluderMask.value)
						|| (Physics.Linecast(closestPoint, explosionPosition, out occluderHit, occluderMask.value)
							&& (occluderHit.point - explosionPosition).sqrMagnitude > 0.01f)))
					{
						continue;
					}
					
					float centerDistance = (closestPoint - explosionPosition).magnitude;
					
					if(centerDistance <= range)
					{
						// Normalised distance from the blast centre to the nearest bounds point: 0
						// at the centre, 1 at the edge. With range 50 and a point 20 away,
						// modifier = 0.4.
						float modifier = Mathf.Clamp01(range > 0.0f ? centerDistance / (range) : 0.0f);
						
						body = col.attachedRigidbody;
						if(body != null)
						{
							if(processBodiesOnce)
							{
								if(hittedBodyCount < maxHitBodies)
								{
									// Each rigidbody is kept once, with the largest modifier seen
									// across its colliders. The search covers only the first
									// hittedBodyCount entries, so stale slots are never matched.
									int index = System.Array.IndexOf(hitBodies, body, 0, hittedBodyCount);
									if(index < 0 || hitModifier[index] < modifier)
									{
										if(index < 0)
										{
											index = hittedBodyCount; hittedBodyCount++;
										}
										
										hitBodies[index] = body;
										hitModifier[index] = modifier;
										// Stored relative to the body's position so it can be
										// rebuilt as world space later, as the body position plus this offset.
										hitPoint[index] = closestPoint - body.position;
									}
								}
								else
								{
									// Once the buffer holds maxHitBodies entries, the remaining
									// colliders are skipped entirely, even ones belonging to
									// bodies already stored.
									break;
								}
							}
							else
							{
								ProcessBody(body, modifier, (closestPoint - body.position), explosionPosition);
							}
						}
					}
				}
				
				if(processBodiesOnce)
				{
					for(int i = 0; i < hittedBodyCount; i++)
					{
						ProcessBody(hitBodies[i], hitModifier[i], hitPoint[i], explosionPosition);
					}
				}
			}
		}
		return true;
	}
	
	protected virtual void ProcessBody(Rigidbody body, float modifier, Vector3 localHitPoint, Vector3 tPos)
	{
		// The curve is sampled with the normalised distance. With the default curve, the centre
		// gets full damage and the edge gets none.
		float perc = damageOverRange.Evaluate(modifier);
		
		float damageAmount = originalDamage.damage * perc;
		if(damageAmount > 0.0f)
		{
			if (Debug.isDebugBuild)
				Debug.Log(string.Format("Explosion Damage: {0} / {1} perc: {2} body: {3}", damageAmount, originalDamage.damage, perc, body));
			
			damage.damage = damageAmount;
			
			Vector3 localPointNorm = localHitPoint;
			localPointNorm.Normalize();
			
			// Push strength falls off with distance through modifier, and a constant upward kick is
			// always added on top.
			DamageObject(body.gameObject, (body.position + localHitPoint), (power * (1.0f - modifier) * -localPointNorm) + (Vector3.up * upwardsModifier));
		}
	}
	
	protected override void DamagerResetToStartValues()
	{
		base.DamagerResetToStartValues();
		// Clears references so pooled reuse doesn't keep bodies from a previous detonation alive.
		// The loop touches only arrays allocated in FinishSetup.
		if(settedUp && processBodiesOnce)
		{
			for(int i=0; i < maxHitBodies; i++)
			{
				hitBodies[i] = null;
			}
		}
	}
}
