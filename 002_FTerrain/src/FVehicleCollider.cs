/*
 * FColliderConnectedGraphics snapshots a transform's local pose and parent so that pose can be put
 * back later. FVehicleCollider is one damageable part of a vehicle. Setup records the poses,
 * gathers the part's colliders and extends its disable list. ProcessCollision and ShotHit turn
 * impacts into FDamage for the controller and, when handlePartDestruction is set, also drain the
 * part's own health. Health below zero calls DestroyPart, which detaches the part under a new
 * Rigidbody and can crash the vehicle; CReset undoes this through RestorePart. CheckCollider maps
 * a hit collider back to its owning part.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class FColliderConnectedGraphics
{
	public Transform wTransform;
	private Vector3 startLocalPosition;
	private Vector3 startPosition;
	private Quaternion startLocalRotation;
	private Quaternion startRotation;
	private Transform startParent;
	
	/// <summary>
	/// Only assigns the transform. The parameterless overload is the one that captures the pose.
	/// </summary>
	public void RecordPositions(Transform tr){
		wTransform = tr;
	}
	
	public void RecordPositions(){
		if(wTransform == null){
			return;
		}
		startLocalPosition = wTransform.localPosition;
		startPosition = wTransform.position;
		startLocalRotation = wTransform.localRotation;
		startRotation = wTransform.rotation;
		startParent = wTransform.parent;
	}
	
	/// <summary>
	/// The parent is restored first so the stored local pose is applied relative to the original
	/// parent. RecordPositions must already have run with a non-null transform.
	/// </summary>
	public void ResetLocalPosition(){
		if(startParent != null){
			wTransform.parent = startParent;
		}
		wTransform.localPosition = startLocalPosition;
		wTransform.localRotation = startLocalRotation;
	}
}

public class FVehicleCollider: FVehicleObject
{	
	public bool sendDamageToController = true;
	public float damageMultiplier = 1;
	
	public Collider mainCollider;
	public Collider[] otherColliders;
	public Collider[] childColliders;
	public bool handlePartDestruction;
	public bool destroyed;
	public float partMass;
	
	private int lastCollId;
	
	public float health = 30;
	public float actualHealth;
	public bool partDestroyedCausesVehicleCrash = true;
	
	public bool disableChildVOsOnDestruction;
	
	public FVehicleObject[] toDisableOnDestruction;
	public GameObject[] gameObjectsToDisableOnDestruction;
	
	private FDamage m_CollisionDmg;
	private float aDamage;
	
	
	private FColliderConnectedGraphics thisTrInfo;
	public FColliderConnectedGraphics[] graphicsParts;
	
	/// <summary>
	/// Falls back to the collider on this same GameObject.
	/// </summary>
	private void Awake()
	{
		if(mainCollider == null){
			mainCollider = collider;
		}
	}
	
	public float minHitMagnitude = 5;
	
	/// <summary>
	/// Poses are recorded here, before any destruction can move them, and health is set to full.
	/// With disableChildVOsOnDestruction, every FVehicleObject on this GameObject and its children,
	/// this part included, is merged into toDisableOnDestruction without duplicates.
	/// </summary>
	public override void Setup(VehicleController cnt){
		base.Setup(cnt);
		if(graphicsParts != null){
			for(int i = 0; i<graphicsParts.Length;i++){
				graphicsParts[i].RecordPositions();
			}
		}
		
		thisTrInfo = new FColliderConnectedGraphics();
		thisTrInfo.wTransform = transform;
		thisTrInfo.RecordPositions();
		
		actualHealth = health;
		GatherColliders();
		
		if(disableChildVOsOnDestruction){
			List<FVehicleObject> list;
			if(toDisableOnDestruction != null){
				list = toDisableOnDestruction.ToList();
			}else{
				list = new List<FVehicleObject>();
			}
			
			FVehicleObject[] vos = gameObject.GetComponentsInChildren<FVehicleObject>(); 
			for(int i = 0 ; i < vos.Length;i++){
				if(!list.Contains(vos[i])){
					list.Add(vos[i]);
				}
			}
			toDisableOnDestruction = list.ToArray();
		}
		
		settedUp = true;
		
		if(hitEffect!=null){
			hitEffect.SetActive(false);
		}
		
		if(sndEmitter == null && needs_sound){
			sndEmitter = GetComponent<FGeneralSoundEmitter>();
		}
	}
	
	/// <summary>
	/// Skipped until Setup has run, because RestorePart needs thisTrInfo and the recorded poses.
	/// </summary>
	public override void CReset (){
		base.CReset ();
		if(!settedUp){
			return;
		}
		actualHealth = health;
		RestorePart();
	}
	
	/// <summary>
	/// Keeps a child collider only when its nearest FVehicleCollider is missing or is this one. A
	/// collider under a nested part is therefore claimed by that nested part alone.
	/// </summary>
	private void GatherColliders(){
		
		childColliders = gameObject.GetComponentsInChildren<Collider>();
		
		List<Collider> fColliders = new List<Collider>();
		if(childColliders != null){
			for(int i = 0;i<childColliders.Length;i++){
				FVehicleCollider vc = childColliders[i].gameObject.GetComponent<FVehicleCollider>();
				if(vc == null){
					vc = childColliders[i].gameObject.GetComponentInParent<FVehicleCollider>();
				}
				if(vc == null || vc == this){
					fColliders.Add(childColliders[i]);
				}
			}
		}
		childColliders = fColliders.ToArray();
	}
	
	public bool CheckCollider(Collider coll){
		
		if(coll == mainCollider){
			return true;
		}
		
		if(otherColliders != null){
			for(int i = 0; i < otherColliders.Length; i++){
				if(coll == otherColliders[i]){
					return true;
				}
			}
		}
		
		if(childColliders != null){
			for(int i = 0;i<childColliders.Length;i++){
				if(coll == childColliders[i]){
					return true;
				}
			}
		}
		return false;
	}
	
	public GameObject hitEffect;
	public ParticleEmitter hitEffectParticles;
	private bool settedUp;
	
	public bool needs_sound;
	public FSound[] collision_sounds;
	public FGeneralSoundEmitter sndEmitter;
	public FCollisionSoundHandler sndCollisionHandler;
	private bool hitEffectLock;
	
	public float minParticles = 6;
	public float maxParticles = 20;
	public float maxMag = 40;
	
	/// <summary>
	/// Invoked 0.8 s after the effect is shown. Clearing the lock lets the next hit show the effect
	/// again.
	/// </summary>
	public void DisableHitEffect(){
		hitEffectLock = false;
		hitEffect.SetActive(false);
		if(needs_sound){
			sndEmitter.Stop();
		}
	}
	
	/// <summary>
	/// Resets to -1 so the next collision id is not dropped as a repeat.
	/// </summary>
	public void ResetCollCheck(){
		lastCollId = -1;
	}
	
	public float lastMagnitude;
	
	/// <summary>
	/// A repeated id is ignored. The sound plays for every new id, but damage needs a controller,
	/// an intact part and mag at least minHitMagnitude. Damage is mag times damageMultiplier.
	/// Example: mag 12 with multiplier 0.5 gives 6. With health 30, five such hits leave 0 and the
	/// sixth drops it to -6, which destroys the part.
	/// </summary>
	public void ProcessCollision(float mag, Vector3 vel, int id, Vector3 hitPosition){
		if(id==lastCollId){
			return;
		}
		lastCollId = id;
		
		ProcessCollisionSound(mag, hitPosition);
		
		if(!controller){
			return;
		}
		
		if(destroyed){
			return;
		}
		
		if(mag < minHitMagnitude){
			return;
		}
		
		ProcessHitEffect(mag, vel, hitPosition);
		
		lastMagnitude = mag;
		aDamage = mag * damageMultiplier;
		
		if(m_CollisionDmg == null){
			m_CollisionDmg = new FDamage();
		}
		m_CollisionDmg.Owner = GameController.scenarioPlayer;
		m_CollisionDmg.damage = aDamage;
		
		bool damageIsLethal;
		bool canApplyDmg = m_CollisionDmg.CanApplyDamageTo(controller.player, out damageIsLethal);
		if(canApplyDmg){
			if(sendDamageToController){
				controller.ApplyDamage(m_CollisionDmg, false);
			}
			
			if(handlePartDestruction){
				actualHealth-=aDamage;
				if(actualHealth < 0){
					DestroyPart(vel);
				}
			}
			
			if(Debug.isDebugBuild){
				Debug.Log("FvehicleCollider ProcessCollision  aDamage = "+aDamage+" this = "+gameObject.name,this);
			}
		}
	}
	
	/// <summary>
	/// Ignored once health is at or below zero. The damage's hitForce becomes the push if the part
	/// breaks off.
	/// </summary>
	public virtual void ShotHit(FDamagerBase info){		
	    if(actualHealth<=0){
	    	return;	
	    }
		bool damageIsLethal;
		if(controller && info.damage.CanApplyDamageTo(controller.player, out damageIsLethal)){
			if(sendDamageToController){
				controller.ApplyDamage(info.damage, false);
			}
			
			aDamage = info.damage.damage;
			
			if(handlePartDestruction){
				actualHealth-=aDamage;
				if(actualHealth < 0){
					DestroyPart(info.damage.hitForce);
				}
			}
		}
	}

	/// <summary>
	/// mag is scaled to 0..1 against maxMag. Example: mag 20 with maxMag 40 gives 0.5, and 6 + (20
	/// - 6) * 0.5 = 13 particles. The lock limits activation to once per 0.8 s, while position and
	/// particles still update on every hit.
	/// </summary>
	public virtual void ProcessHitEffect(float mag, Vector3 vel, Vector3 hitPosition){
		if(hitEffect!=null){
			hitEffect.transform.position = hitPosition;
			
			mag = Mathf.Clamp(mag,0,maxMag)/maxMag;
			
			if(!hitEffectLock){
				hitEffect.SetActive(true);
				hitEffectLock = true;
				Invoke("DisableHitEffect",0.8f);
			}
			
			if(hitEffectParticles!=null){
				hitEffectParticles.Emit(Mathf.RoundToInt(minParticles+(maxParticles - minParticles)*mag));
			}
		}
		if(needs_sound){
			sndEmitter.Play(collision_sounds[Random.Range(0,collision_sounds.Length)]);
		}
		
	}
	
	private void ProcessCollisionSound(float mag, Vector3 hitPosition){
		if(sndCollisionHandler != null){
			sndCollisionHandler.Play(hitPosition, mag, 0);
		}
	}
	
	/// <summary>
	/// Graphics parts are reparented under this transform and shifted by the controller's graphics
	/// offset so they travel with the detached part. The part then gets a Rigidbody, is unparented
	/// and pushed by vel.
	/// </summary>
	private void DestroyPart(Vector3 vel){
		if(destroyed){
			return;
		}
		
		destroyed = true;
		if(toDisableOnDestruction != null){
			for(int i = 0;i < toDisableOnDestruction.Length;i++){
				if(toDisableOnDestruction[i] != null){
					toDisableOnDestruction[i].on = false;
				}
			}
		}
		
		if(gameObjectsToDisableOnDestruction != null){
			for(int i = 0;i < gameObjectsToDisableOnDestruction.Length;i++){
				if(gameObjectsToDisableOnDestruction[i] != null){
					gameObjectsToDisableOnDestruction[i].SetActive(false);
				}
			}
		}
		
	    if(graphicsParts != null){
			for(int i = 0; i<graphicsParts.Length;i++){
				graphicsParts[i].wTransform.parent = transform;
				graphicsParts[i].wTransform.localPosition = graphicsParts[i].wTransform.localPosition - controller.GetGraphicsOffset();
			}
		}
		
		Rigidbody rb = gameObject.AddComponent<Rigidbody>();
		transform.parent = null;
		rb.AddForce(vel);
		
		if(partDestroyedCausesVehicleCrash && controller!=null){
			
			// The 99999 damage goes through the controller's normal damage path to crash the
			// vehicle.
			controller.ApplyDamage(new FDamage(99999, transform.position, Vector3.up), false);
		}
	}

	/// <summary>
	/// Reverses DestroyPart: it re-enables the GameObjects, restores the graphics and this part's
	/// own parent and pose, removes the added Rigidbody, then recomputes the vehicle's center of
	/// mass.
	/// </summary>
	private void RestorePart(){
		destroyed = false;
		
		if(gameObjectsToDisableOnDestruction != null){
			for(int i = 0;i < gameObjectsToDisableOnDestruction.Length;i++){
				if(gameObjectsToDisableOnDestruction[i] != null){
					gameObjectsToDisableOnDestruction[i].SetActive(true);
				}
			}
		}
		
		if(graphicsParts != null){
			for(int i = 0; i<graphicsParts.Length;i++){
				graphicsParts[i].ResetLocalPosition();
			}
		}
		
		Rigidbody rb = gameObject.GetComponent<Rigidbody>();
		if(rb != null){
			Destroy(rb);
		}
		
		thisTrInfo.ResetLocalPosition();
		controller.UpdateCenterOfMass();
	}
}
