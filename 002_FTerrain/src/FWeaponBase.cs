/*
 * Base vehicle weapon component that owns a list of ammo clips, fires bullets from a rotating set
 * of fire mouths, and manages reload timing, clip switching and targeting. A local shot goes from
 * Fire to Internal_Fire, which gates on nextFireTime, records network sync parameters and calls
 * DoFire. Remote peers replay that shot by passing those parameters to FireWithNetParams, which
 * also ends in DoFire. Reloads and clip switches share the reloading flag, nextFireTime and a
 * single scheduled ReloadEndInvoke. An assigned targeting system calls back through TSysDelegate
 * to update line of sight, filter and sort targets, and reports lock changes that set the shooting
 * target. Setup, PrototypeSetup or SetupAsPoolInstance must run SetupClips before firing so that
 * mainClip is set.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class FWeaponBase : FVehicleObject
{
	public enum Type {
		Generic,
		MachineGun,
		Cannon,
		MissileLauncher,
		LaserGun
	}
	public Type type;
	public bool reloadOnEmptyClip = true;
	public bool reloadOnRefill = true;
	
	public bool switchClipWhenOutOfAmmo = true;
	
	public Transform[] 				fireMouths = new Transform[0];
	protected int 					fireMouthIndex;
	/// <summary>
	/// Returns null when fireMouthIndex falls outside the array, which includes the case where
	/// fireMouths is empty.
	/// </summary>
	public Transform 				fireMouth { get { return 0<=fireMouthIndex && fireMouthIndex<fireMouths.Length ? fireMouths[fireMouthIndex] : null; } }
	
	public FWeaponSoundController 	soundController;
	protected LayerMask 			occludersLayerMask;
	public FLayerMaskType 			occludersLayerMaskType = FLayerMaskType.SightOccluders;
	

	public FClip 	MainClip { get { return mainClip; } }
	
	public List<FClip> clips = new List<FClip>() { new FClip() };
	protected FClip  mainClip;	
	protected float nextFireTime = 0;
	/// <summary>
	/// A nextFireTime of zero or less counts as never set, so a fresh weapon can fire at once.
	/// </summary>
	public bool CanFireNow { get { return nextFireTime <= 0 || Time.time >= nextFireTime; } }

	public float actualDamageMod = 1;
	protected FTarget m_Target;
	public FTarget Target { get { return m_Target; } }

	public FTargetingSystem targetingSystem;

	public System.Action onOutOfAmmo, onReload, onFire;
	
	public FWeaponMuzzleEffect muzzleEffect;
	
	
	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor. If there is no valid
	/// fire mouth, it creates a child object one world unit along +Z from the weapon and makes that
	/// the only entry.
	/// </summary>
	protected void Reset() {
		if(fireMouth==null) {
			GameObject go = new GameObject("_FireMouth0");
			go.transform.parent = transform;
			go.transform.position = transform.position + Vector3.forward;
			go.transform.rotation = transform.rotation;
			fireMouths = new Transform[] {go.transform};
		}
	}
	
	public override void PrototypeSetup()
	{
		base.PrototypeSetup();
		SetupClips();
	}
	
	/// <summary>
	/// PrototypeSetup and SetupAsPoolInstance both end in SetupClips, so pooled copies get their
	/// clips bound to this weapon.
	/// </summary>
	public void SetupAsPoolInstance()
	{
		SetupClips();
	}
	
	public override void Setup(VehicleController cnt)
	{
		// cache mask
		occludersLayerMask = FLayerMask.GetMask(occludersLayerMaskType);

		base.Setup(cnt);

		if(muzzleEffect) muzzleEffect.Setup(this);

		SetupTargetingSystem();

		SetupClips();
	}

	private void SetupTargetingSystem() {
		if(targetingSystem!=null)
		{
			if(controller!=null) {
				targetingSystem.PlayerSet(controller.player);
			}
			
			// Removing the handler before adding it keeps a single subscription when Setup runs
			// more than once.
			targetingSystem.bestTargetLockStatusChanged -= HandleBestTargetLockStatusChanged;
			targetingSystem.bestTargetLockStatusChanged += HandleBestTargetLockStatusChanged;
			targetingSystem.SetTSysDelegate(TSysDelegate);
		}
	}
	
	public override void Toggle(bool st)
	{
		base.Toggle(st);
		if(targetingSystem!=null) targetingSystem.enabled = st;
	}
	
	/// <summary>
	/// Tears down the clips, unsubscribes from the targeting system and drops all callbacks before
	/// the base cleanup runs.
	/// </summary>
	protected override void OnDestroy() {
		if(clips!=null) {
			for(int i=0;i<clips.Count;++i) {
				if(clips[i]!=null) clips[i].OnDestroy();
			}
			clips.Clear();
			clips = null;
		}

		if(targetingSystem != null) {
			targetingSystem.bestTargetLockStatusChanged -= HandleBestTargetLockStatusChanged;
			targetingSystem.UnsetTSysDelegate(TSysDelegate);
			targetingSystem = null;
		}

		onOutOfAmmo = null;
		onReload = null;
		onFire = null;

		controller = null;
		mainClip = null;
		
		base.OnDestroy();
	}
	


	// burst
	public bool burstMode = false;
	public int burstBulletLength = 4;
	public float burstWaitTime = 1;
	float nextBurstTime = 0;
	bool doingBurst = false;
	int burstShots = 0;
	
	/// <summary>
	/// Drives burst mode. While a burst is active it tries one shot per frame and counts down
	/// burstShots for each shot that fires. The burst ends once the counter drops below zero, or
	/// when the main clip is missing or empty. A shot that fails only because of the fire-rate
	/// cooldown keeps the burst going.
	/// </summary>
	public void Update()
	{
		if(doingBurst)
		{
			if ( Internal_Fire() )
			{
				burstShots--;
				if ( burstShots<0 ) {
					doingBurst = false;
				}
			} else if ( mainClip == null || mainClip.isEmpty ) {
				doingBurst = false;
			}	
		}
	}
	
	public bool reloading = false;

	// targeting
	private void HandleBestTargetLockStatusChanged (FTargetingSystem.TargetInfo bestTargetInfo, FTargetingSystem.TargetInfoStatus oldstatus)
	{
		if ( bestTargetInfo.locked ) {
			SetShootingTarget(bestTargetInfo.target);
		} else {
			SetShootingTarget(null);
		}	
	}
	
	
	/// <summary>
	/// Single callback handed to the targeting system. It dispatches on the command and maps the
	/// boolean answer to 1 or 0. It returns 0 for updates and for unknown commands.
	/// </summary>
	private int TSysDelegate(FTargetingSystem.DelegateCommand cmd, FTargetingSystem.TargetInfo tiA, FTargetingSystem.TargetInfo tiB)
	{
		switch ( cmd )
		{
			case FTargetingSystem.DelegateCommand.SortTargets:		return Internal_TargetSorter(tiA, tiB);
			case FTargetingSystem.DelegateCommand.UpdateTargetInfo:	Internal_TSysTargetInfoUpdate(tiA);	return 0;			
			case FTargetingSystem.DelegateCommand.CanBeBestTarget:	return Internal_CanBeBestTarget(tiA) ? 1 : 0;
		}
		return 0;
	}

	public void TSysTargetInfoUpdate(FTargetingSystem.TargetInfo ti) {
		Internal_TSysTargetInfoUpdate(ti);
	}

	protected virtual void Internal_TSysTargetInfoUpdate(FTargetingSystem.TargetInfo ti) {
		// Line of sight is refreshed at most every 0.1 seconds per target, and the stored value is
		// reused between checks.
		if ( Time.time >= ti.losCheckTime ) {
			bool prevLos = ti.lineOfSight;
			Vector3 tp0 = ti.target.GetPosition();
			// Aims half a unit above the target's reported position.
			tp0.y += 0.5f;
			// Casts in both directions and counts sight as clear when either cast hits nothing.
			// Physics.Linecast does not report a collider that contains its start point, so the
			// two directions can differ.
			ti.lineOfSight = !Physics.Linecast(tp0, fireMouth.position, occludersLayerMask.value) || !Physics.Linecast(fireMouth.position, tp0, occludersLayerMask.value);
			ti.losCheckTime = Time.time + 0.1f;
		}
	}
	
	public bool CanBeBestTarget(FTargetingSystem.TargetInfo ti) {
		return Internal_CanBeBestTarget(ti);
	}
	
	protected virtual bool Internal_CanBeBestTarget(FTargetingSystem.TargetInfo ti) {
		// A target qualifies only when it is visible and in range.
		return ti.lineOfSight && !ti.outOfRange;
	}
	
	public int TargetSorter(FTargetingSystem.TargetInfo t0, FTargetingSystem.TargetInfo t1) {
		return Internal_TargetSorter(t0, t1);
	}
	
	protected virtual int Internal_TargetSorter(FTargetingSystem.TargetInfo t0, FTargetingSystem.TargetInfo t1) {
		// Returning 0 treats every pair as equal, which leaves the order to the targeting system;
		// subclasses override this to rank targets.
		return 0;
	}
	
	
	
	
	
	// Clips
	public void SetupClips() {
		mainClip = null;
		if(clips!=null) {
			for(int i=0;i<clips.Count;++i) {
				if(clips[i]!=null) {
					clips[i].Setup(this);
					if(mainClip==null) mainClip = clips[i];
				}
			}
		}
		if(mainClip==null) {
			throw new System.NullReferenceException(this+" Cannot setup a weapon with no clips!");
		}
	}
	
	/// <summary>
	/// Looks up a clip by bullet type, checking the main clip first and then the list in order.
	/// Returns null when nothing matches.
	/// </summary>
	protected FClip clip(FBulletType type) {
		if(mainClip!=null && mainClip.bullet.type==type) return mainClip;
		if(clips!=null) {
			for(int i=0;i<clips.Count;++i) {
				if(clips[i].bullet.type==type) return clips[i];
			}
		}
		return null;
	}
	
	public void MaxOut() {
		if(mainClip!=null && mainClip.bullet!=null) {
			MaxOut(mainClip.bullet.type);
		} else {
			Debug.LogError("no Bullet in clip", this);
		}
	}	
	
	public void MaxOut(FBulletType type) {
		FClip c = clip(type);
		if(c!=null) c.MaxOut();
	}
	
	/// <summary>
	/// Merges a clip by bullet type. A matching clip is refilled by the amount RefillCount reports;
	/// otherwise a copy of the passed clip is appended, so the caller's instance is not stored.
	/// Either way, the result becomes the main clip.
	/// </summary>
	public void AddClip(FClip _clip) {
		if(_clip!=null) {
			FClip c = clip(_clip.bullet.type);
			if(c!=null) {
				Debug.Log("AddClip: refilling "+c.RefillCount(_clip)+" of type: "+c.bullet.type);
				Refill(c, c.RefillCount(_clip));
			} else {
				Debug.Log("AddClip: adding new clip of type: "+_clip.bullet.type);
				c = new FClip();
				c.Copy(_clip);
				clips.Add(c);
			}
			mainClip = c;
		}
	}
	
	public void Refill(FBulletType type, float count) {
		Refill(clip(type), count);
	}
	
	public void Refill(FClip _clip, float count) {
		if(_clip!=null) {
			_clip.Refill(count);
			// After a refill, a clip still below capacity is reloaded with effects when
			// reloadOnRefill is set.
			if(reloadOnRefill && _clip.ammo<_clip.capacity) Reload(_clip, true);
		}
	}
	
	
	public bool Reload() 
	{
		return Reload(mainClip, true);		
	}
	
	public bool Reload(FBulletType type)
	{
		return Reload(type, true);		
	}
	
	public bool Reload(FBulletType type, bool fx)
	{
		return Reload(clip(type), fx);		
	}
	
	/// <summary>
	/// Returns what the clip's own Reload reports. On success it marks the weapon as reloading,
	/// blocks firing for reloadTime and schedules ReloadEndInvoke. Any pending ReloadEndInvoke is
	/// cancelled first, so only the latest reload ends the lock. Effects run whether or not the
	/// reload succeeded, so a refused reload plays the deny sound.
	/// </summary>
	public bool Reload(FClip _clip, bool fx)
	{
		bool res = false;
		if(_clip!=null) {
			res = _clip.Reload();
			if(res) {
				reloading = true;
				CancelInvoke ("ReloadEndInvoke");
				nextFireTime = Time.time + _clip.reloadTime;
				Invoke ("ReloadEndInvoke", _clip.reloadTime);
			}
			if(fx) StartCoroutine(ReloadFX(res, _clip.reloadTime));
		}
		return res;
	}
	
	protected virtual IEnumerator ReloadFX(bool reloaded, float reloadTime) 
	{
		// wait until we hear the sound
		if(reloaded) {
			// Plays the reload sound about half a second before the reload ends. With a reloadTime
			// of 2 it waits 1.5 seconds; with 0.3 it plays at once.
			float t = Mathf.Max(0, reloadTime-0.5f);
			while(t>0) {
				t -= Time.deltaTime;
				yield return null;
			}
			
			if(soundController!=null) soundController.Reload();
		} else {
			if(soundController!=null) soundController.DenyReload();
		}
		yield break;
	}
	
	/// <summary>
	/// Raises onOutOfAmmo before switching clips, so handlers still see the exhausted clip as the
	/// main one.
	/// </summary>
	protected void OutOfAmmo() {
		if(onOutOfAmmo!=null) onOutOfAmmo();
		if(switchClipWhenOutOfAmmo) {
			SwitchClip();
		}
	}
	
	/// <summary>
	/// Removes the main clip from the list and falls back to the first remaining clip, or to null
	/// when none remain.
	/// </summary>
	protected void DiscardClip() {
		if(mainClip!=null && clips!=null) {
			clips.Remove(mainClip);
			if(clips.Count>0) {
				mainClip = clips[0];
			} else {
				mainClip = null;
			}
		}
	}
	
	/// <summary>
	/// Both passes scan from the end of the list. The first pass wants a clip, other than the main
	/// one, that is neither out of ammo nor empty. The second pass accepts an empty clip that is
	/// not out of ammo, and reloads it. A successful switch then applies the same reload lock and
	/// timing as Reload, using the new clip's reloadTime.
	/// </summary>
	protected bool SwitchClip() {
		bool switched = false;
		FClip cl = null;
		// try to switch to another clip which is not empty
		for(int i=clips.Count-1;i>=0;--i) {
			cl = clips[i];
			if(cl!=mainClip && !cl.isOutOfAmmo && !cl.isEmpty) {
				mainClip = cl;
				switched = true;
				break;
			}
		}
		// try to switch to another clip which is out of ammo
		if(!switched) {
			for(int i=clips.Count-1;i>=0;--i) {
				cl = clips[i];
				if(cl!=mainClip && !cl.isOutOfAmmo) {
					mainClip = cl;
					cl.Reload();
					switched = true;
					break;
				}
			}
		}				
		// raize fx
		if(switched) {
			Debug.Log(controller+" switching clip to "+mainClip.bullet.type);
			reloading = true;
			CancelInvoke ("ReloadEndInvoke");
			nextFireTime = Time.time + cl.reloadTime;
			Invoke ("ReloadEndInvoke", cl.reloadTime);
			StartCoroutine(SwitchFX());			
		}
		return switched;
	}
 
	public void ReloadEndInvoke() {
		if(onReload!=null) onReload();
		reloading = false;
	}
	
	protected IEnumerator SwitchFX() 
	{
		// wait until we hear the sound
		float t = Mathf.Max(0, mainClip.reloadTime-0.5f);
		while(t>0) {
			yield return null;
			t -= Time.deltaTime;
		}
		
		if(soundController) soundController.SwitchClip();
		yield break;
	}		
	
	/// <summary>
	/// Cycles through the fire mouths; with three mouths, index 2 wraps to 0. An empty fireMouths
	/// array makes the modulo throw.
	/// </summary>
	protected void NextFireMouth() {
		fireMouthIndex++;
		fireMouthIndex = fireMouthIndex % fireMouths.Length;
	}
	
	//
	//! Override to setup sync command datas.
	protected virtual int FireParamsCount { get { return 5;} }
	
	protected FNetPacket[] m_fireParams = null;

	/// <summary>
	/// Builds the packet array lazily and rebuilds it only when FireParamsCount changes, so the
	/// same packet objects are reused for every shot.
	/// </summary>
	protected void CreateFireParams() {
		if(m_fireParams==null || m_fireParams.Length!=FireParamsCount) {
			m_fireParams = new FNetPacket[FireParamsCount];
			PopulateFireParams(m_fireParams);
		}
	}
	
	//!
	//! Override to configure your firing structure data type and length.
	//! Return the amount of elements that makes the Array containing your fire params.
	protected virtual int PopulateFireParams(FNetPacket[] _fireParams) {
		int i = 0;
		_fireParams[i++] = new FNetDataInt(-1);	// 0: weapon clip index
		_fireParams[i++] = new FNetDataString(null);		// 1: target identifier
		_fireParams[i++] = new FNetDataQuaternion();	// 2: fire mouth's rotation
		_fireParams[i++] = new FNetDataInt(-1);	// 3: the new bullet instance ID
		_fireParams[i++] = new FNetDataVector3();	// 4: fire position
		return i;
	}
	
	protected int SetNetFireParams(FClip _clip, int bulletInstanceId) {
		CreateFireParams();
		return Internal_SetNetFireParams(m_fireParams, _clip, bulletInstanceId);
	}
	
	/// <summary>
	/// Writes values in the same slot order that PopulateFireParams creates, and each cast assumes
	/// that slot's type, so a subclass that changes one must change the other. The clip slot holds
	/// -1 when the clip is not in the list.
	/// </summary>
	protected int Internal_SetNetFireParams(FNetPacket[] fireParams, FClip _clip, int bulletInstanceId) {
		int i = 0;
		// 0:
		((FNetDataInt)fireParams[i++]).value = clips.IndexOf((FClip)_clip);

		// 1:
		((FNetDataString)fireParams[i++]).value = (m_Target!=null) ? m_Target.identifier : null;

		// 2:
		((FNetDataQuaternion)fireParams[i++]).value = fireMouth.rotation;

		// 3: assume all the same.
		((FNetDataInt)fireParams[i++]).value = bulletInstanceId;

		// 4: actual position: assume almost all the same.
		((FNetDataVector3)fireParams[i++]).value = fireMouth.position;
		
		return i;
	}
	
	public virtual FNetPacket[] GetNetFireParams() {
		return m_fireParams;
	}

	/// <summary>
	/// Replays a remote shot. Nothing happens unless the clip index is inside the list. The target
	/// is resolved by its identifier, and the fire position falls back to the local fire mouth when
	/// the array has no fifth entry.
	/// </summary>
	public virtual void FireWithNetParams(FNetPacket[] fireParams) {
		// 0
		FNetDataInt wp_idx = (FNetDataInt)fireParams[0];
		if(wp_idx!=null && 0<=wp_idx.value && wp_idx.value<clips.Count) {

			// 1
			FNetDataString target_id = (FNetDataString)fireParams[1];
			SetShootingTarget(FTargetManager.GetTarget(target_id.value));

			// 2
			FNetDataQuaternion rot = (FNetDataQuaternion)fireParams[2];
			Quaternion qr0 = rot.value;

			// 3
			FNetDataInt instanceId = (FNetDataInt)fireParams[3];
			if(instanceId!=null) {

				// 4
				FNetDataVector3 pos = fireParams.Length>4 ? (FNetDataVector3)fireParams[4] : null;
				Vector3 fpos0 = (pos==null) ? (Vector3)fireMouth.position : pos.value;

				// start the firing process
				DoFire(clips[wp_idx.value], fpos0, rot.value, instanceId.value);
			} else {
				Debug.LogError("FWeaponBase: FireWithNetParams cannot fire: bulletInstanceId == null");
			}
		}
	}	
	
	
	// Fire
	public bool Fire(FBulletType type) {
		// Makes the clip of that type the main clip before firing. If none matches, mainClip
		// becomes null and Internal_Fire does nothing.
		mainClip = clip(type);
		return Fire();
	}
	
	/// <summary>
	/// In burst mode this only starts a burst and returns true without firing; Update fires the
	/// shots. A call made during an active burst returns false.
	/// </summary>
	public bool Fire()
	{
		if(burstMode)
		{
			if ( doingBurst ) {
				return false;
			}
			
			doingBurst = true;
			nextBurstTime = Time.time + burstWaitTime;
			burstShots = burstBulletLength;
			return true;
		} else {
			return Internal_Fire();
		}
	}
	
	protected virtual bool Internal_Fire()
	{
		bool fired = false;
		if(nextFireTime<=Time.time) {
			FClip temp_mainClip = mainClip;
			if(temp_mainClip!=null) {
				// The cooldown is consumed before DoFire runs, so a shot refused for an empty clip
				// still waits fireRate.
				nextFireTime = Time.time+temp_mainClip.fireRate;
				if(temp_mainClip.bullet!=null) {
					// in case of using rigibody bullets, this is pretty tricky, as the bullet instance is reused as the executon of the
					// fire command. So i need to make the process in two steps: 1st peek the next instance of the bullet just to calculate
					// the properties that need to be sync over the network: most of them requires getting a reference of the instance that will 
					// fire, then i pass them to the DoFire function that is when the clip.InstantiateBullet is actually called.
					// for non-rigidbody it is not so important, but i keep being consistent and apply same methods for both types.
					// i could do the same in the clip, probably.
					FBullet _peekInstance = (temp_mainClip.bullet.isRigidbody) ? temp_mainClip.PeekNextBulletInstance() : temp_mainClip.bullet;
					// For rigidbody bullets the ID comes from the pooled instance that DoFire will
					// use; otherwise it comes from the prototype. This ID is what remote peers
					// receive.
					int bulletInstanceID = _peekInstance.poolBehaviour.PoolGetInstanceId();					

					if(FNetwork.Running) {
						// Network parameters are captured before DoFire advances the fire mouth.
						SetNetFireParams(temp_mainClip, bulletInstanceID);
					}
					
					Vector3 firePosition = fireMouth.position;
					fired = DoFire(temp_mainClip, firePosition, fireMouth.rotation, bulletInstanceID);
					
					if(fired) {			
						// kickback
						if(temp_mainClip.bullet.kickback && controller!=null) {
							controller.this_rigidbody.AddForceAtPosition(
								-temp_mainClip.bullet.kickbackForce*fireMouth.forward,
								firePosition, ForceMode.Force);
						}
					
						// Ammo is taken only for shots that fired. An out-of-ammo clip triggers
						// OutOfAmmo; a clip that is only empty is reloaded when reloadOnEmptyClip
						// is set.
						temp_mainClip.ammo--;
						
						if(temp_mainClip.isOutOfAmmo) {
							OutOfAmmo();
						} else if(temp_mainClip.isEmpty && reloadOnEmptyClip) {
							Reload(temp_mainClip, true);
						}
					}
				}
			}
		}
		return fired;
	}
	
	/// <summary>
	/// Shared by local and network firing. Returns false for a null clip or a missing bullet, and
	/// plays the out-of-ammo sound for an empty clip.
	/// </summary>
	protected bool DoFire(FClip _clip, Vector3 firePosition, Quaternion fireRotation, int bulletInstanceID)
	{
		bool fired = false;
		if(_clip==null) {
			Debug.Log (this+" [ERROR] Weapon has not been set up");
		}
		else if(!_clip.isEmpty) 
		{
			if(_clip.bullet!=null) {			
				BulletPrototypePreFireSetup(_clip.bullet);
				
				Vector3 fireDirection = fireRotation * Vector3.forward;
			
				// fx
				if(muzzleEffect) muzzleEffect.Fire(firePosition, fireDirection);
					
					
				// Create the bullets ...
				if(_clip.bullet.isRigidbody)
				{
					// rigidbodys have been tested and polished, so far seems to work fine.
					FBullet bullet = _clip.InstantiateBullet(bulletInstanceID, firePosition, fireRotation);
					SetupBulletInstance(bullet);
		
					// Velocity is set before the force, so the bullet keeps the vehicle's motion
					// and the launch force adds to it.
					if(_clip.bullet.useRelativeVelocity) {
						if(controller!=null && controller.this_rigidbody!=null) {
							bullet._rigidbody.velocity = controller.this_rigidbody.velocity;
						}
						else Debug.LogError("FBullet: should have applied controller rigidbody velocity to bullet, but no controller or not controller.this_rigidbody was found.", gameObject);
					}
					
					// Pushes along the bullet's local +Z with a magnitude of power.
					bullet._rigidbody.AddRelativeForce(0, 0, _clip.bullet.power);
				}
				else
				{
					// bullets non rigidbody are tricky, they are simulations made through a raycast, but those simulations
					// are a bit weak since they also need to be visually attractive so i need to polish them always.
					RaycastHit hit;
					// A non-rigidbody bullet is a single raycast limited to its range and hit
					// mask; a miss has no further effect.
					if(UnityEngine.Physics.Raycast(firePosition, fireDirection, out hit, _clip.bullet.range, _clip.bullet.HitMask.value)) {
						
						StartCoroutine(ProcessHit(_clip, hit, fireDirection));
					}				
				}
							
				if(soundController!=null) soundController.Fire();
				if (onFire != null) { 
					onFire();
				}
				
				// The fire mouth advances only after a successful shot.
				NextFireMouth();
				
				fired = true;
			} else {
				Debug.LogError(this+" [ERROR] _clip bullet is not assigned");
			}
		} else {
			if(soundController!=null) soundController.OutOfAmmo();
		}
		return fired;
	}
	
	protected virtual void BulletPrototypePreFireSetup(FBullet bullet) {
	}
	
	protected virtual void SetupBulletInstance(FBullet bullet) {
		if (bullet != null) {
			GameObject bulletGameObject = bullet.gameObject;
			bulletGameObject.SetActive(true);
			
			// Falls back to the scenario player when the weapon has no controller.
			bullet.SetupWithPlayer(controller!=null ? controller.player : GameController.scenarioPlayer);
			
			if (m_Target != null) {
				// DontRequireReceiver lets bullets without a SetTarget handler ignore the target.
				bulletGameObject.SendMessage ("SetTarget", m_Target, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	protected virtual IEnumerator ProcessHit(FClip _clip, RaycastHit hit, Vector3 hitDir) {
		
		Collider hitCollider = hit.collider;
		if(hitCollider!=null) {
			GameObject goHit = null;

			// Prefers the attached rigidbody's object, so a hit on a child collider reports the
			// body that owns it.
			Rigidbody hitBody = hitCollider.attachedRigidbody;
			if(hitBody!=null) {
				goHit = hitBody.gameObject;
			} else { 
				goHit = hitCollider.gameObject;
			}

			if(goHit!=null) {
				_clip.bullet.SimulateHit(goHit, hit.point, hit.normal);
			}
			
		}
		yield break;
	}
	
	public void SetShootingTarget(FTarget target)
	{
		// notify about target changed
		if(m_Target!=target) TargetChanged(m_Target, target);
		// set new value
		m_Target = target;
	}
	
	protected virtual void TargetChanged(FTarget oldTarget, FTarget newTarget)
	{
	}
	
	/// <summary>
	/// Stops the pending reload end and any effect coroutines when the component is disabled.
	/// </summary>
	public void OnDisable()
	{
		CancelInvoke ("ReloadEndInvoke");
		StopAllCoroutines ();
	}
}
