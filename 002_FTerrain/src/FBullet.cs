/*
 * A pooled projectile damager that turns a collision into a hit sound, an optional pooled hit
 * effect and a damage impulse, and then destroys itself when destroyOnHit is set. Only the
 * network-local copy detects collisions. Remote copies switch their collider off at start and
 * setup, and they replay the sound and the effect from network events that carry the position, the
 * rotation and the effect's pool instance id. The hit-effect prototype is built in
 * CreatePrototypes and pooled in CreatePools. DamagerResetToStartValues re-enables a collider only
 * if SetColliderDisabled switched it off.
 */
using UnityEngine;

public class FBullet : FDamagerBase {
	
	public enum SpawnHitEffectTime
	{
		OnHit = 0,
		AtEndOfLife
	}
	
	#region Properties
	
	/// <summary>
	/// Method ids that are sent with netView.Event and matched in Internal_NetworkEventHandler, so
	/// the sending and receiving peers must use the same values.
	/// </summary>
	private const int kNetEventRemotePlayHitSound = 187239;
	private const int kNetEventRemoteSpawnHitEffect = 823649;
	
	public FBulletType type;
	
	public bool destroyOnHit = true;
	public bool isRigidbody = false;
	
	public Collider bulletCollider;
	public bool useRelativeVelocity = false;
	
	public string hitEffectResource;
	/// <summary>
	/// -1 means no hit-effect prototype; CreatePrototypes builds one only while this is negative,
	/// and HasHitEffect tests against -1.
	/// </summary>
	public int hitEffectPrototypeId = -1;
	/// <summary>
	/// Holds the prototype object only between CreatePrototypes and CreatePools, which destroys it
	/// once the effect pool exists.
	/// </summary>
	protected GameObject hitEffect;
	public bool setHitEffectParent;
	public SpawnHitEffectTime spawnHitEffectTime;
	
	public FGeneralSoundEmitter soundEmitter;
	public FSound whistleSound;
	public FSound hitSound;
	public bool randomSoundPitch = false;
	
	public TrailRenderer trailRenderer;
	
	public Rigidbody _rigidbody;
	protected Vector3 normalVel;
	protected float speed;
	
	/// <summary>
	/// Set only when SetColliderDisabled turned off a collider that was enabled, so the reset
	/// re-enables nothing it did not disable.
	/// </summary>
	protected bool resetColliderStatus = false;

	/// <summary>
	/// -1 means no trail time was captured; DamagerAwake saves the real value, OnDie sets the trail
	/// to -1, and DamagerStart restores the saved value.
	/// </summary>
	protected float trR_time = -1f;
	
	public bool kickback = true;
	public float kickbackForce = 700f;
	
	public bool HasHitEffect {get {return(hitEffectPrototypeId != -1);}}
	
	public virtual float RandomHitSoundPitch
	{
		get
		{
			return Random.Range (0.8f, 1.4f);
		}
	}

	#endregion
	
	#region Init
	
	/// <summary>
	/// Power is scaled by mass for rigidbody bullets, so power 10 with mass 0.5 becomes 5.
	/// </summary>
	protected override void DamagerReset()
	{
		base.DamagerReset();
		
		gameObject.SetActive(false);
		
		damage.type = FDamageType.Bullet;
		type = FBulletType.Ballistic;
		
		kickback = true;
		kickbackForce = 200f;
		
		_rigidbody = GetComponent<Rigidbody>();
		isRigidbody = _rigidbody != null;

		bulletCollider = collider;
		
		useRelativeVelocity = false;
		
		if( isRigidbody )
		{
			power *= _rigidbody.mass;
		}
	}
	
	public override void PrototypeSetup()
	{
		base.PrototypeSetup();
		
		_rigidbody = GetComponent<Rigidbody>();
		
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Builds the effect prototype once; if the effect is itself a damager, its PrototypeSetup runs
	/// so its own prototypes exist before pools are made.
	/// </summary>
	protected override void CreatePrototypes()
	{
		base.CreatePrototypes();
		
		if(hitEffectPrototypeId < 0)
		{
			hitEffectPrototypeId = FPoolManager.CreatePrototype<FDamagerBase, FPoolableBehaviour>(hitEffectResource);
			if(hitEffectPrototypeId >= 0)
			{
				hitEffect = FPoolManager.GetPrototype(hitEffectPrototypeId);
				FDamagerBase tempDM = hitEffect.GetComponent<FDamagerBase>();
				if(tempDM != null)
				{
					tempDM.PrototypeSetup();
				}
			}
		}
	}
	
	protected override void DamagerAwake()
	{
		if(trailRenderer)
		{
			trR_time = trailRenderer.time;
		}

		base.DamagerAwake();
	}
	
	/// <summary>
	/// Returns true when the base pool succeeds and either there is no hit effect or the effect's
	/// nested pools and its own pool are created. The effect pool matches the bullet pool, e.g. 10
	/// bullets give 10 effects. Each pooled effect's network view is attached under this bullet's
	/// view.
	/// </summary>
	public override bool CreatePools (int thisPoolSize)
	{
		if(base.CreatePools(thisPoolSize))
		{
			if(hitEffectPrototypeId >= 0)
			{
				int hitEffectsPoolSize = thisPoolSize;
				bool fxCreated = true;
				
				if(hitEffect != null)
				{
					FDamagerBase temp = hitEffect.GetComponent<FDamagerBase>();
					if(temp != null)
					{
						fxCreated = temp.CreatePools(hitEffectsPoolSize);
					}
				}
				
				if(fxCreated && FPoolManager.CreatePool(hitEffectPrototypeId, hitEffectsPoolSize)) {

					FPoolManager.IteratePool(hitEffectPrototypeId, delegate(FPoolableBehaviour pbh) {
						if(pbh != null)
						{
							FDamagerBase damager = pbh.pooledComponent as FDamagerBase;
							if(damager != null && damager.netView != null)
							{
								damager.netView.AssignRootView(netView, false);
							}
						}
					});
					
					// Destroy prototype
					Destroy(hitEffect);
					return true;
				}
			} else { return true; }
		}
		return false;
	}
	
	#endregion
	
	#region Start
	
	/// <summary>
	/// Remote copies lose their collider before IgnoreVehicleColliders runs, so that call skips
	/// them.
	/// </summary>
	protected override void DamagerStart ()
	{
		if (!IsNetworkLocal)
		{
			SetColliderDisabled();
		}

		IgnoreVehicleColliders();
		
		if(trailRenderer && trR_time != -1f)
		{
			trailRenderer.time = trR_time;
		}
		
		base.DamagerStart();
	}
	
	/// <summary>
	/// Logs a warning when playerInfo is set but there is no vehicle or the object is inactive.
	/// </summary>
	protected void IgnoreVehicleColliders()
	{
		if(bulletCollider != null && bulletCollider.enabled)
		{
			if(playerInfo != null)
			{
				if(playerInfo.actualVehicle != null && gameObject.activeSelf)
				{
					playerInfo.actualVehicle.IgnoreCollider(bulletCollider);
				}
				else
				{
					Debug.LogWarning(
						"Missconfigured bullet\nplayerInfo.actualVehicle: " + playerInfo.actualVehicle +
						"\ngameObject.activeSelf: " + gameObject.activeSelf,
						gameObject);
				}
			}
		}
	}
	
	#endregion
	
	/// <summary>
	/// Velocity (0,0,20) gives speed 20 and normalVel (0,0,1). At zero speed normalVel becomes
	/// zero, so a later Hit applies no push.
	/// </summary>
	protected override void DamagerUpdate()
	{
		base.DamagerUpdate();
		
		if(_rigidbody != null)
		{
			speed = _rigidbody.velocity.magnitude;
			if(speed > 0.0f)
			{
				normalVel = _rigidbody.velocity;
				normalVel /= speed;
				
				_transform.rotation = Quaternion.LookRotation(normalVel, Vector3.up);
			}
			else
			{
				normalVel *= speed;
			}
		}
	}
	
	protected void SetColliderDisabled()
	{
		if(bulletCollider != null && bulletCollider.enabled)
		{
			resetColliderStatus = true;
			bulletCollider.enabled = false;
		}
	}
	
	protected override void FinishSetup ()
	{
		if (!IsNetworkLocal)
		{
			SetColliderDisabled();
		}

		IgnoreVehicleColliders();
		
		base.FinishSetup();
	}
	
	/// <summary>
	/// The whistle starts only once the damager is ready, and only with both an emitter and a
	/// sound.
	/// </summary>
	protected override void Ready ()
	{
		base.Ready ();
		
		if(soundEmitter != null && whistleSound != null)
		{
			soundEmitter.Play(whistleSound);
		}
	}
	
	/// <summary>
	/// A vehicle collider's own object takes precedence over its rigidbody's object, so that part
	/// receives the damage. Only the first contact is used.
	/// </summary>
	void OnCollisionEnter(Collision other)
	{
		if(!started || !settedUp) return;
		
		if(IsNetworkLocal)
		{
			if (other != null && other.contacts.Length > 0)
			{
				GameObject obj = null;
				
				Collider col = other.collider;
				Rigidbody body = col.attachedRigidbody;
				
				FVehicleCollider vc = col.GetComponent<FVehicleCollider>();
				if(vc != null)
				{
					obj = col.gameObject;
				}
				else if(body != null)
				{
					obj = body.gameObject;
				}
				else
				{
					obj = col.gameObject;
				}
				
				ContactPoint cp = other.contacts[0];
				
				Hit(obj, cp.point, cp.normal);
			}
		}
	}
	
	#region Damaging

	/// <summary>
	/// Runs the Hit path directly, without the started, settedUp or network-local checks that the
	/// collision path applies.
	/// </summary>
	public void SimulateHit(GameObject hitObject, Vector3 position, Vector3 normal)
	{
		Hit(hitObject, position, normal);
	}
	
	/// <summary>
	/// The collider is disabled first so the same bullet cannot register a second collision. Push:
	/// direction = -normal, scaled by dot(normalVel, direction) * CurrentImpulse. A head-on hit at
	/// speed 20 with mass 0.5 gives an impulse of 10 into the surface, and a 60° glancing hit gives
	/// 5. Destruction comes last.
	/// </summary>
	protected virtual void Hit(GameObject hitObject, Vector3 position, Vector3 normal)
	{
		if(destroyOnHit)
		{
			SetColliderDisabled();
		}
		
		PlayHitSound(position);

		FPoolManager.UIID fxId = FPoolManager.UIID.Invalid;
		GameObject spawnedHitEffect = null;
		
		if(spawnHitEffectTime == SpawnHitEffectTime.OnHit)
		{
			// This spawns the hit effect
			spawnedHitEffect = SpawnHitEffect(position,
				Quaternion.LookRotation(Vector3.forward, normal),
				out fxId);
		}
		

		if(hitObject != null)
		{
			if(setHitEffectParent && spawnedHitEffect != null)
			{
				// Passes the effect's UIID so a receiver on the hit object can parent the effect.
				hitObject.SendMessage(kMsgSetHitEffectParent, fxId, SendMessageOptions.DontRequireReceiver);
			}
			
			Vector3 direction = -normal;
			DamageObject(hitObject, position, direction * (Vector3.Dot(normalVel, direction) * CurrentImpulse));
		}
		
		if(destroyOnHit)
		{
			DamagerDestroy();
		}
	}
	
	#endregion
	
	#region Networking
	
	protected override void Internal_NetworkEventHandler(FNetEvent netEvent)
	{
		base.Internal_NetworkEventHandler (netEvent);
		
		switch(netEvent.Method)
		{
		case kNetEventRemotePlayHitSound:
			RemotePlayHitSound(netEvent);
			break;
		case kNetEventRemoteSpawnHitEffect:
			RemoteSpawnHitEffect(netEvent);
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// Plays the sound only if argument 0 can be read as a position.
	/// </summary>
	private void RemotePlayHitSound(FNetRPC rpc)
	{
		Vector3 position = Vector3.zero;
		
		if(rpc.GetArg(0, ref position))
		{
			PlayHitSound(position);
		}
	}
	
	private void RemotePlayHitSound(FNetEvent netEvent)
	{
		FNetDataVector3 position = netEvent.GetArg<FNetDataVector3>(0);
		
		if(position != null)
		{
			PlayHitSound(position.value);
		}
	}
	
	/// <summary>
	/// The local networked copy broadcasts before it plays. Remote receivers call this with
	/// IsNetworkLocal false, so they do not broadcast again.
	/// </summary>
	protected void PlayHitSound(Vector3 position)
	{
		if(hitSound.clip != null)
		{
			if(netView != null && FNetwork.Running && IsNetworkLocal)
			{
				FNetDataVector3 netArgPosition = FClassPool<FNetDataVector3>.sharedPool.Alloc();
				netArgPosition.value = position;
				
				netView.Event(kNetEventRemotePlayHitSound, netArgPosition);
				
				FClassPool<FNetDataVector3>.sharedPool.Release(netArgPosition);
			}
			
			if(randomSoundPitch)
			{
				hitSound.pitch = RandomHitSoundPitch;
			}

			FMainAudioController.PlayClipAtPosition(hitSound.clip, position, FAudioLayer.Effects);
		}
	}
	
	private void RemoteSpawnHitEffect(FNetRPC rpc)
	{
		int hitEffectInstId = -1;
		Vector3 position = Vector3.zero;
		Quaternion rotation = Quaternion.identity;
		
		rpc.GetArg(0, ref hitEffectInstId);
		rpc.GetArg(1, ref position);
		rpc.GetArg(2, ref rotation);
		
		DoSpawnHitEffect(hitEffectInstId, position, rotation);
	}
	
	/// <summary>
	/// Missing arguments fall back to instance id -1, the zero position and the identity rotation.
	/// </summary>
	private void RemoteSpawnHitEffect(FNetEvent netEvent)
	{
		int hitEffectInstId = -1;
		Vector3 position = Vector3.zero;
		Quaternion rotation = Quaternion.identity;
		
		FNetDataInt netArgHitEffectInstId = netEvent.GetArg<FNetDataInt>(0);
		
		if(netArgHitEffectInstId != null)
		{
			hitEffectInstId = netArgHitEffectInstId.value;
		}
		
		FNetDataVector3 netArgPosition = netEvent.GetArg<FNetDataVector3>(1);
		
		if(netArgPosition != null)
		{
			position = netArgPosition.value;
		}
		
		FNetDataQuaternion netArgRotation = netEvent.GetArg<FNetDataQuaternion>(2);
		
		if(netArgRotation != null)
		{
			rotation = netArgRotation.value;
		}
		
		DoSpawnHitEffect(hitEffectInstId, position, rotation);
	}
	
	/// <summary>
	/// Reserves a pool instance and sends its instance id, so remote peers enable the same instance
	/// number in their own pools. The UIID is tested as a bool; a false result, or no prototype,
	/// returns null.
	/// </summary>
	protected GameObject SpawnHitEffect(Vector3 position, Quaternion rotation, out FPoolManager.UIID hitFxUIID)
	{
		hitFxUIID = FPoolManager.UIID.Invalid;
		
		if(hitEffectPrototypeId >= 0)
		{
			hitFxUIID = FPoolManager.GetInstanceUIID(hitEffectPrototypeId);
			if(hitFxUIID)
			{
				if(netView != null && FNetwork.Running && IsNetworkLocal)
				{
					FNetDataInt netArgPrototypeId = FClassPool<FNetDataInt>.sharedPool.Alloc();
					netArgPrototypeId.value = hitFxUIID.instanceId;
					
					FNetDataVector3 netArgPosition = FClassPool<FNetDataVector3>.sharedPool.Alloc();
					netArgPosition.value = position;
					
					FNetDataQuaternion netArgRotation = FClassPool<FNetDataQuaternion>.sharedPool.Alloc();
					netArgRotation.value = rotation;
					
					netView.Event(kNetEventRemoteSpawnHitEffect, 
					              netArgPrototypeId, 
					              netArgPosition,
					              netArgRotation);
					
					FClassPool<FNetDataInt>.sharedPool.Release(netArgPrototypeId);
					FClassPool<FNetDataVector3>.sharedPool.Release(netArgPosition);
					FClassPool<FNetDataQuaternion>.sharedPool.Release(netArgRotation);
				}
				
				return DoSpawnHitEffect(hitFxUIID.instanceId, position, rotation);
			}
		}
		return null;
	}
	
	/// <summary>
	/// Pairs the given instance id with this bullet's effect prototype id. Returns null when the
	/// lookup finds nothing.
	/// </summary>
	protected GameObject DoSpawnHitEffect(int hitEffectInstId, Vector3 position, Quaternion rotation)
	{
		FPoolableBehaviour poolableEffect = FPoolManager.GetInstanceByUIID(new FPoolManager.UIID(hitEffectPrototypeId, hitEffectInstId));
		if(poolableEffect != null)
		{
			poolableEffect.PoolEnable(position, rotation);
			
			GameObject newObj = poolableEffect.cachedGameObject;

			SendSetupMessageToObject(newObj);
			
			return newObj;
		}
		return null;
	}
	
	#endregion
	
	/// <summary>
	/// End-of-life effects spawn only on the local side at the bullet's current pose; remote peers
	/// receive them through the spawn event.
	/// </summary>
	protected override void OnDie()
	{
		base.OnDie ();
		
		if(IsNetworkLocal)
		{
			if(spawnHitEffectTime == SpawnHitEffectTime.AtEndOfLife)
			{
				GameObject hitEffectObject = null;
				FPoolManager.UIID fxId = FPoolManager.UIID.Invalid;
				
				hitEffectObject = SpawnHitEffect(_transform.position, _transform.rotation, out fxId);
			}
		}
		
		if(trailRenderer)
		{
			trailRenderer.time = -1f;
		}
	}
	
	protected override void DamagerResetToStartValues ()
	{
		base.DamagerResetToStartValues ();
		
		if(resetColliderStatus)
		{
			resetColliderStatus = false;
			
			bulletCollider.enabled = true;
		}
	}
	
	protected override void DestroyPrototypesAndPools ()
	{
		base.DestroyPrototypesAndPools ();
		
		FPoolManager.DestroyPrototypeAndItsPool(ref hitEffectPrototypeId);
	}
	
	/// <summary>
	/// Rigidbody bullets use momentum (speed 20 × mass 0.5 = 10); the others use power unchanged.
	/// </summary>
	public float CurrentImpulse
	{
		get
		{
			return isRigidbody ? speed * _rigidbody.mass : power;
		}
	}
	
	/// <summary>
	/// Non-rigidbody bullets report infinite velocity.
	/// </summary>
	public virtual float InitialVelocity
	{
		get
		{
			return isRigidbody ? BallisticsUtils.InstantVelocity(power, rigidbody.mass, Time.fixedDeltaTime) : Mathf.Infinity;
		}
	}
	
	public bool UsesGravity
	{
		get { return rigidbody != null && rigidbody.useGravity; }
	}
}
