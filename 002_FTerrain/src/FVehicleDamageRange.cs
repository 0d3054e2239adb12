/*
 * FVehicleDamageRange is a damage band over (minDamage, maxDamage]. CheckDamage applies its
 * reactions only for a value inside that band. The reactions are messages, animations, an effect
 * placed at the hit point, a sound, and enabling or disabling behaviours. CReset reverses the
 * behaviour toggles, clears the used and played flags and releases the spawned effect.
 * FVehicleDamageRangeAnimation plays a named clip at a set speed, optionally only once per reset.
 */
using UnityEngine;



[System.Serializable]
public class FVehicleDamageRange
{
	public bool oneTimeOnly;
	private bool used;
	public float minDamage;
	public float maxDamage;
	
	public FGeneralObjMessageHandler messages;
	
	public FVehicleDamageRangeAnimation[] animation;
	
	
	public bool usePooledEffect;
	private FPoolableBehaviour poolInstance;
	public PoolEffectType poolEffectType;
	public int poolPrototypeId;
	
	public bool applyHitEffectOnHitPosition;
	public GameObject hitPositionEffect;
	private GameObject spawnedHitEffect;
	public bool parentHitEffect;
	public bool handleEffectRotation = true;
	
	public FGeneralSoundEmitter soundEmitter;
	public FSound damageSound;
	
	public MonoBehaviour[] toDisableMono;
	public MonoBehaviour[] toEnableMono;
	
	/// <summary>
	/// Reverses ApplyDamage: disabled behaviours are re-enabled and enabled ones are disabled
	/// again. A pooled effect goes back to its pool, while an instantiated one is destroyed.
	/// </summary>
	public void CReset(){
		used = false;
		if(animation!=null){
			for(int i = 0; i< animation.Length;i++){
				if(animation[i]!=null){
					animation[i].CReset();
				}
			}
		}
		if(spawnedHitEffect!=null){
			if(usePooledEffect){
				if(poolInstance!=null){
					poolInstance.PoolDisable();
					poolInstance = null;
				}
				spawnedHitEffect = null;
			}else{
				GameObject.Destroy(spawnedHitEffect);
			}
		}
		if(toDisableMono!=null){
			for(int i = 0; i< toDisableMono.Length;i++){
				if(toDisableMono[i] != null){
					toDisableMono[i].enabled = true;
				}
			}
		}
		if(toEnableMono!=null){
			for(int i = 0; i< toEnableMono.Length;i++){
				if(toEnableMono[i] != null){
					toEnableMono[i].enabled = false;
				}
			}
		}
	}
	
	Vector3 tmpSpPos;
	Quaternion tmpSpRot;
	
	/// <summary>
	/// The lower bound is exclusive and the upper bound inclusive. Example: with min 10 and max 50,
	/// 10 is rejected, while 10.1 and 50 apply.
	/// </summary>
	public virtual bool CheckDamage(float vl, FDamage dmg, Transform tr = null){
		if(vl > minDamage){
			if(vl <= maxDamage){
				ApplyDamage(dmg, tr);
				return true;	
			}
		}
		return false;
	}
	
	/// <summary>
	/// With oneTimeOnly set, this runs once until CReset. A pooled effect is fetched fresh on each
	/// call, while a non-pooled one is instantiated once and then just moved. With
	/// handleEffectRotation the effect faces against the hit force.
	/// </summary>
	public virtual void ApplyDamage(FDamage dmg, Transform tr = null){
		if(oneTimeOnly && used){
			return;	
		}
		if(messages!=null){
			messages.Communicate();
		}
		if(animation!=null){
			for(int i = 0; i< animation.Length;i++){
				if(animation[i]!=null){
					animation[i].Play();
				}
			}
		}
		
		poolInstance = null;
			
		if(applyHitEffectOnHitPosition){
			if(hitPositionEffect!=null || usePooledEffect){
				if(usePooledEffect){
					poolInstance = FEffectsPoolsManager.GetInstance(poolEffectType, poolPrototypeId);
					if(poolInstance != null){
						spawnedHitEffect = poolInstance.gameObject;
					}
				}else{
					if(spawnedHitEffect==null){
						spawnedHitEffect = (GameObject)Object.Instantiate(hitPositionEffect);
					}
				}
				if(spawnedHitEffect!=null){
					tmpSpPos = dmg.hitPoint;
					if(handleEffectRotation){
						tmpSpRot = Quaternion.LookRotation(-dmg.hitForce.normalized);
					}else{
						tmpSpRot = Quaternion.identity;
					}
					spawnedHitEffect.transform.position = tmpSpPos;
					spawnedHitEffect.transform.rotation = tmpSpRot;
					
					if(tr!=null && parentHitEffect){
						spawnedHitEffect.transform.parent = tr;
					}
					if(poolInstance != null){
						poolInstance.PoolEnable(tmpSpPos, tmpSpRot, false, null);
					}
				}
			}
		}
		
		if(soundEmitter!=null && damageSound!=null){
			soundEmitter.Play(damageSound);
		}
		
		if(toDisableMono != null){
			for(int i = 0; i < toDisableMono.Length; i++){
				if(toDisableMono[i] != null){
					toDisableMono[i].enabled = false;
				}
			}
		}
		if(toEnableMono != null){
			for(int i = 0; i < toEnableMono.Length; i++){
				if(toEnableMono[i] != null){
					toEnableMono[i].enabled = true;
				}
			}
		}
		used = true;
	}
	
	
	/// <summary>
	/// This is a plain serializable class, so Unity does not call this itself; the owner has to
	/// call it.
	/// </summary>
	public void OnDestroy(){
		if(poolInstance!=null){
			poolInstance.PoolDisable();
		}
	}
}


[System.Serializable]
public class FVehicleDamageRangeAnimation{
	public bool playOnceOnly;
	public string clipName;	
	public float speed = 1f;
	public Animation animation;
	
	private bool played;
	
	public void CReset(){
		played = false;
	}
	
	/// <summary>
	/// The clip's speed is set on its state before playing. playOnceOnly blocks replays until
	/// CReset.
	/// </summary>
	public void Play(){
		if(animation!=null){
			if(!string.IsNullOrEmpty(clipName)){
				if(playOnceOnly && played){
					return;
				}
				animation[clipName].speed = speed;
				animation.Play(clipName);
				played = true;
			}
		}
	}
}
