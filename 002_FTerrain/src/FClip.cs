/*
 * Magazine state for a weapon: rounds in the clip (ammo), reserve rounds (availableAmmo), and the
 * pooled bullet it fires. Setup links the clip to a weapon, builds the bullet prototype and pool
 * once (-1 means none yet), and fills both counts. It attaches the network view of each pooled
 * bullet under the weapon controller's addon view. PeekNextBulletInstance and InstantiateBullet
 * take bullets from that pool, and Reload moves reserve rounds into the clip.
 */
using UnityEngine;

[System.Serializable]
public class FClip
{
	public bool isInfinite = false;
	public float ammo = 3f;
	public float capacity = 3f;
	
	public float availableAmmo = 60f;
	public float maxAvailableAmmo = 60f;
	
	public float fireRate = 0.7f;
	public float reloadTime = 2.0f;
	
	public string bulletResource;
	public FBullet bullet;
	
	protected FWeaponBase weapon;
	
	public int bulletPrototypeId = -1;
		
	/// <summary>
	/// Takes an existing prototype, so Setup skips creating one.
	/// </summary>
	public FClip(int aBulletPrototypeId) : this()
	{
		bulletPrototypeId = aBulletPrototypeId;
		bullet = FPoolManager.GetPrototype<FBullet>(aBulletPrototypeId);
	}
	
	public FClip()
	{
		isInfinite = false;
		
		ammo = 3f;
		capacity = 3f;
		
		availableAmmo = 60f;
		maxAvailableAmmo = 60f;
		
		fireRate = 0.7f;
		
		reloadTime = 2.0f;
		
		bulletResource = null;
		bullet = null;

		bulletPrototypeId = -1;
	}
	
	public bool isOutOfAmmo
	{
		get { return (ammo == 0 && availableAmmo == 0); }
	}
	
	public bool isEmpty
	{
		get { return ammo <= 0; }
	}
	
	public bool isFull
	{
		get { return ammo == capacity; }
	}
	
	/// <summary>
	/// Reserve divided by capacity, e.g. 60 / 3 = 20.
	/// </summary>
	public float remainingCharges {
		get {
			return availableAmmo / capacity;
		}
	}
	
	/// <summary>
	/// Shares the bullet reference and prototype id, so both clips refer to the same pool.
	/// </summary>
	public void Copy(FClip clip)
	{
		isInfinite = clip.isInfinite;
		
		ammo = clip.ammo;
		capacity = clip.capacity;
		
		availableAmmo = clip.availableAmmo;
		maxAvailableAmmo = clip.maxAvailableAmmo;
		
		fireRate = clip.fireRate;
		
		reloadTime = clip.reloadTime;
		
		bulletResource = clip.bulletResource != null ? string.Copy(clip.bulletResource) : null;
		bullet = clip.bullet;
		bulletPrototypeId = clip.bulletPrototypeId;
	}
	
	/// <summary>
	/// With a null weapon only the reference is stored; no bullet setup and no ammo fill happen.
	/// </summary>
	public void Setup(FWeaponBase w)
	{
		weapon = w;
		if(weapon != null)
		{
			SetupBullet();
			MaxOut();
		}
	}
	
	protected void SetupBullet()
	{
		if(bulletPrototypeId == -1)
		{
			bulletPrototypeId = FPoolManager.CreatePrototype<FBullet, FPoolableBehaviour>(bulletResource);
			if(bulletPrototypeId != -1)
			{
				bullet = FPoolManager.GetPrototype<FBullet>(bulletPrototypeId);
				if(bullet == null)
				{
					Debug.Log("FClip SetupBullet Error !!!! PoolManager didn't give instance !!");
					return;
				}
				bullet.PrototypeSetup();

				int bulletPoolSize = 0;
				if(bullet.isRigidbody)
				{
					// lifeSpan 2 and fireRate 0.7 give round(2.857) + 2 = 5 bullets, never fewer
					// than 1.
					bulletPoolSize = Mathf.Max(1, Mathf.RoundToInt(bullet.lifeSpan / fireRate) + 2);
				}
				else
				{
					Debug.LogError("<b>(Harmless)(To Be Removed) Bullet Pool Size Will Be Zero, because the bullet prototype is not a rigidbody!</b>");
				}
				// The bullet's own pools, such as hit effects, are created first; the bullet pool
				// is created only if they succeed.
				if(!bullet.CreatePools(bulletPoolSize) || !FPoolManager.CreatePool(bulletPrototypeId, bulletPoolSize)) {
					Debug.LogError(this + ": [ERROR] could not create pool of " + bulletPoolSize, weapon.gameObject);
				}
			}
			else
			{
				Debug.LogError(this + ": [ERROR] could not create prototype of " + bulletResource);
			}
		}
		
		// Also runs when the prototype already existed, so bullets are re-attached to the current
		// weapon's network view.
		if(bulletPrototypeId != -1 &&
			weapon.controller != null && weapon.controller.addonController != null)
		{
			FPoolManager.IteratePool(bulletPrototypeId, delegate(FPoolableBehaviour pbh) {
				if(pbh != null)
				{
					FBullet bullet = pbh.pooledComponent as FBullet;
					if(bullet != null && bullet.netView != null)
					{
						bullet.netView.AssignRootView(weapon.controller.addonController.netView, false);
					}
				}
			});
			Debug.Log("Bullet pool OK: " + bulletPrototypeId +" - " + bullet, weapon.gameObject);
		}
	}
	
	/// <summary>
	/// Returns the next pooled bullet without enabling it; for a non-rigidbody bullet it returns
	/// the prototype itself.
	/// </summary>
	public FBullet PeekNextBulletInstance()
	{
		if(bulletPrototypeId != -1)
		{
			if(bullet.isRigidbody)
			{
				FPoolableBehaviour instance = FPoolManager.PeekInstance(bulletPrototypeId);
				if(instance != null)
				{
					FBullet bullet = instance.pooledComponent as FBullet;
					if(bullet == null)
					{
						Debug.LogError("inst: " + instance + " compo: " + instance.pooledComponent, instance.gameObject);
					}
					return bullet;
				}
			}
			else
			{
				Debug.LogWarning("Returing bullet prototype because bullet is not a rigidbody!", weapon);
				return bullet;
			}
		}
		return null;
	}
	
	public FBullet InstantiateBullet (int bulletInstanceId, Vector3 position, Quaternion rotation)
	{
		if(bulletPrototypeId != -1)
		{
			if(bullet.isRigidbody)
			{
				FPoolableBehaviour instance = FPoolManager.GetInstanceByUIID(new FPoolManager.UIID(bulletPrototypeId, bulletInstanceId));
				if(instance != null)
				{
					instance.PoolEnable(position, rotation);
					return instance.pooledComponent as FBullet;
				}
			}
			else
			{
				Debug.LogError("Cannot instantiate a bullet that is not a rigidbody!", weapon);
			}
		}
		return null;
	}
	
	public void OnDestroy()
	{
		if(bulletPrototypeId != -1)
		{
			FPoolManager.DestroyPrototypeAndItsPool(ref bulletPrototypeId, false);
		}
	}
	
	public void MaxOut()
	{
		availableAmmo = maxAvailableAmmo;
		ammo = capacity;
	}
	
	public float RefillCount(FClip _clip)
	{
		return _clip.ammo + _clip.availableAmmo;
	}
	
	/// <summary>
	/// Capacity 3, ammo 1, count 10: 2 rounds go into the clip and the reserve becomes min(8, 60) =
	/// 8. The reserve is replaced, not added to.
	/// </summary>
	public void Refill(float count)
	{	
		float refillCount = 0f;
		
		refillCount = Mathf.Min(count, capacity - ammo);
		
		ammo += refillCount;
		count -= refillCount;
		
		availableAmmo = Mathf.Min(count, maxAvailableAmmo);
	}
	
	/// <summary>
	/// Infinite clips fill without touching the reserve. Capacity 3, ammo 1, reserve 1: ammo
	/// becomes 2, reserve 0, result true; a full clip returns false.
	/// </summary>
	public bool Reload()
	{
		float reloadCount = 0f;
		bool success = false;
		
		if(isInfinite)
		{
			reloadCount = capacity - ammo;
		}
		else
		{
			reloadCount = Mathf.Min(availableAmmo, capacity - ammo);
			availableAmmo -= reloadCount;
		}
		
		ammo += reloadCount;
		
		success = reloadCount > 0;
		
		return success;
	}
}
