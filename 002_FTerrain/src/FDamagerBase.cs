/*
 * Base behaviour for a timed damage-dealing object: Awake snapshots the inspector damage, enabling
 * starts a lifetime of lifeSpan seconds, and Update destroys it once Time.time reaches dieTime.
 * Setup and OnEnable can come in either order, and Ready runs only after both have happened.
 * Destruction tells remote copies over the net view, then returns the object to its pool or
 * destroys it. OnDisable restores damage to the snapshot and clears the owner so a pooled instance
 * can be reused.
 */
using UnityEngine;

public class FDamagerBase : MonoBehaviour 
{
	public const string 
		kMsgSetup = "Setup",
		kMsgSetupWithPlayer = "SetupWithPlayer",
		kMsgSetTarget = "SetTarget",
		kMsgSetHitEffectParent = "SetHitEffectParent";

	/// <summary>
	/// Net event id sent by DamagerDestroy and matched in Internal_NetworkEventHandler so remote
	/// copies destroy themselves as well.
	/// </summary>
	private const int kNetEventRemoteDamagerDestroy = 871263;
	
	// Variables :
	public FDamage damage;  // the damage done by this damager.
	public bool setupOnAwake;
	public bool setupOnEnable;
	public float power = 1000; // the power :)
	public float range = 2000; // the weapon range
	public float lifeSpan = 1; // shot lifetime
	public FLayerMaskType hitMaskType = FLayerMaskType.BulletHit; // hit layer mask type
	public string hitMessage = "ShotHit"; // shot hit message
	public SendMessageOptions hitMessageOptions = SendMessageOptions.DontRequireReceiver; // sendmessage options
	protected LayerMask hitMask; // ray mask cache
	protected FPlayer playerInfo; // owner
	public FPoolableBehaviour poolBehaviour;
	protected Transform _transform;
	protected float dieTime; // time to die, when Time.time exceeds this value
	protected bool started;
	protected bool settedUp;
	protected FDamage originalDamage;
	public FNetView netView;

	public FPlayer PlayerInfo 
	{
		get { return playerInfo; }
	}

	public LayerMask HitMask 
	{
		get { return hitMask; }
	}

	public bool IsNetworkLocal
	{
		get 
		{
			// Net view locality wins; without one, the owner's locality is used, and with no owner
			// the damager counts as local.
			return (netView != null) ? 
				netView.IsLocal : 
				((playerInfo != null) ? playerInfo.isNetworkLocal : true);
		}
	}

	private void Reset()
	{
		DamagerReset();
	}

	private void Awake()
	{
		DamagerAwake();
	}

	private void OnEnable()
	{
		DamagerStart();
	}

	private void Update()
	{
		DamagerUpdate();
		
		if (started && Time.time >= dieTime)
		{
			// Remote copies wait for the destroy event; the check below forces destruction two
			// seconds later if it never comes, e.g. lifeSpan 1 enabled at t=10 gives a local
			// destroy at 11 and a forced remote destroy at 13.
			if (netView == null || IsNetworkLocal)
			{
				DamagerDestroy();	
			}

			if (Time.time >= dieTime + 2)
			{
				Debug.Log("FDamagerBase ERROR detected immortality due to network mess");
				DamagerDestroy();
			}
		}
	}

	protected virtual void DamagerReset()
	{
		// default
		damage = new FDamage();
		damage.damage = 10f;
		damage.type = FDamageType.Generic;
		power = 1000f;
		range = 2000f;
		lifeSpan = 1f;
		hitMessage = "ShotHit";
		hitMessageOptions = SendMessageOptions.DontRequireReceiver;
	}

	public virtual void PrototypeSetup()
	{
		hitMask = FLayerMask.GetMask(hitMaskType);
		poolBehaviour = GetComponent<FPoolableBehaviour>();
		netView = GetComponent<FNetView>();

		CreatePrototypes();
	}

	protected virtual void CreatePrototypes() {}

	public virtual bool CreatePools(int thisPoolSize)
	{
		return true;
	}

	protected virtual void DamagerAwake()
	{
		if (netView != null)
		{
			netView.OnNetworkEvent += HandleOnNetworkEvent;
		}

		if (originalDamage == null)
		{
			originalDamage = new FDamage();
		}

		// Taken on each Awake so DamagerResetToStartValues can copy the inspector values back when
		// a pooled instance is disabled.
		originalDamage.Copy(damage);

		if (setupOnAwake)
		{
			Setup();	
		}
	}

	private void HandleOnNetworkEvent(FNetEvent netEvent)
	{
		Internal_NetworkEventHandler(netEvent);
	}

	protected virtual void Internal_NetworkEventHandler(FNetEvent netEvent)
	{
		switch(netEvent.Method)
		{
		case kNetEventRemoteDamagerDestroy:
			RemoteDamagerDestroy();
			break;
		}
	}
	
	protected virtual void DamagerStart()
	{
		// security (never allow a negative range)
		if (range < 0)
		{
			range = 0;
		}

		if (_transform == null)
		{
			_transform = transform;
		}
		
		// Reset on every enable, so each pooled reuse gets a full lifetime.
		dieTime = Time.time + lifeSpan;
		started = true;
		
		if (setupOnEnable) 
		{
			Setup();
		}

		else if (settedUp) 
		{
			Ready();
		}
	}
	
	public void Setup() 
	{
		FinishSetup();
		// The flag is set before the started check, so whichever of Setup and OnEnable runs second
		// triggers Ready.
		settedUp = true;

		if (started) 
		{
			Ready();	
		}
	}

	protected virtual void FinishSetup()
	{

	}

	public virtual void SetupWithPlayer(FPlayer owner)
	{
		playerInfo = owner;
		Setup();
	}

	public void SendSetupMessageToObject(GameObject obj)
	{
		if (obj != null)
		{
			if (playerInfo != null)
			{
				obj.SendMessage(FDamagerBase.kMsgSetupWithPlayer, playerInfo, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				obj.SendMessage(FDamagerBase.kMsgSetup, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	protected virtual void DamagerUpdate()
	{
	}

	protected virtual void Ready()
	{
		hitMask = FLayerMask.GetMask(hitMaskType);
	}

	private void RemoteDamagerDestroy()
	{
		DamagerDestroy();
	}
	
	protected virtual void DamagerDestroy()
	{
		OnDie();

		// Only the local view sends the event; remote receivers run this method too, but IsLocal
		// is false there, so it is not sent back.
		if (netView != null && FNetwork.Running && netView.IsLocal)
		{
			netView.Event(kNetEventRemoteDamagerDestroy);
		}

		if (poolBehaviour != null)
		{
			// Disabling triggers OnDisable, which resets state for the next reuse.
			poolBehaviour.PoolDisable();
		}
		else
		{
			Destroy(gameObject);
		}
	}

	protected virtual void OnDie() {}

	private void OnDisable()
	{
		StopAllCoroutines();
		// After this, the next enable waits for a new Setup unless setupOnEnable is set.
		DamagerResetToStartValues();
	}

	private void OnDestroy()
	{
		DamagerOnDestroy();
	}

	protected virtual void DamagerOnDestroy()
	{
		if (netView != null)
		{
			netView.OnNetworkEvent -= HandleOnNetworkEvent;
		}

		DestroyPrototypesAndPools();
	}

	protected virtual void DestroyPrototypesAndPools() {}

	protected virtual void DamagerResetToStartValues()
	{
		started = false;
		settedUp = false;
		playerInfo = null;
		damage.Copy(originalDamage);
	}
	
	// Employ this with your own hit damage code.
	public void DamageObject(GameObject hitObj, Vector3 hitPos, Vector3 hitDirMag) 
	{
		// Owner stores the player id, or -2 when playerInfo is null; the receiver gets this
		// damager as the message argument and reads damage from it.
		damage.Owner = playerInfo;
		damage.hitPoint = hitPos;
		damage.hitForce = hitDirMag;
		
		hitObj.SendMessage(hitMessage, this, hitMessageOptions);
	}
}

//EOF//
