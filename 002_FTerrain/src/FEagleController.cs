/*
 * Drives an eagle that, given a target, appears at an offset from it and dives toward an aim point
 * on it. It then follows the target for attackTime seconds while playing the Attack animation,
 * deals heavy damage and climbs away. The chasing, attacking and climbing flags form the state
 * machine that Update advances. A local player's death hides the eagle and returns it to its spawn
 * position.
 */
using UnityEngine;

public class FEagleController : MonoBehaviour {
	
	public float diveSpeed = 10;
	public Animator animator;
	public float finalAttackDistance = 2;
	private bool chasing;
	private bool attacking;
	private bool climbing;
	public float attackTime = 4;
	public Vector3 aimOffset;
	private Transform actualTarget;
	public Vector3 lookAtModVector3 = new Vector3(0,1,0);
	private float attackEndTime;
	
	
	public Vector3 attackStartOffset = new Vector3(0,50,100);
	private Vector3 wPosition;
	private float actualDist;
	private Vector3 climbPosition;
	public bool attackButton;
	private Vector3 spawnPos;
	public FGeneralSoundEmitter emitter;
	
	public FSound eagleSound;
	public FSound eagleSound2;
	private bool eventsRegistered;
	
	
	public void Awake()
	{
		RegisterEvents();
		spawnPos = transform.position;
	}
	
	public void OnDestroy()
	{
		DeRegisterEvents();
	}
	
	private void RegisterEvents()
	{
		// The flag prevents a duplicate subscription and lets OnDestroy remove exactly the one
		// that was added.
		if (eventsRegistered) {
			return;
		}
		GameController.onPlayerDead+=PlayerDead;
		eventsRegistered = true;
	}
	
	private void DeRegisterEvents()
	{
		if (!eventsRegistered) {
			return;
		}
		GameController.onPlayerDead-=PlayerDead;
		eventsRegistered = false;
	}
	
	private void PlayerDead(FPlayer pl)
	{
		if(pl != null && pl.isLocal)
		{
			ResetAttack();
		}
	}
	
	private void MakeSound()
	{
		if(emitter == null)
		{
			emitter = gameObject.GetComponent<FGeneralSoundEmitter>();
		}
		if(emitter == null)
		{
			Debug.Log(this + " SHIT !!!!! no emitter in MakeSound function !!!!!");
			return;
		}
		if(Random.value < 0.5f)
		{
			emitter.Play(eagleSound);
		}
		else
		{
			emitter.Play(eagleSound2);
		}
	}

	
	public void AttackTarget(Transform tgt)
	{
		// A new target is ignored while a dive or an attack is in progress.
		if(chasing || attacking)
		{
			return;
		}
		actualTarget = tgt;
		// attackStartOffset is in the target's local space, so the default (0,50,100) places the
		// eagle 50 units above and 100 ahead of the target, scaled by its transform.
		transform.position = tgt.TransformPoint(attackStartOffset);
		chasing = true;
		attacking = false;
		climbing = false;
		
		transform.LookAt(actualTarget.position, lookAtModVector3);
		
		gameObject.SetActive(true);
		MakeSound();
	}
	
	public void ResetAttack()
	{
		transform.position = spawnPos;
		
		climbing = true;
		chasing = false;
		attacking = false;
		gameObject.SetActive(false);
	}
	
	public void Update () 
	{
		if(chasing || (attacking && Time.time < attackEndTime && !climbing))
		{
			wPosition = actualTarget.TransformPoint(aimOffset);
			actualDist = Mathf.Abs((wPosition - transform.position).magnitude);
			
			// Coming within finalAttackDistance starts the timed attack once. From then on the
			// eagle keeps following the target until attackEndTime.
			if(actualDist < finalAttackDistance && !attacking)
			{
				attackEndTime = Time.time + attackTime;
				attacking = true;
				chasing = false;
				
				animator.SetTrigger("Attack");
			}
			
			if(actualDist > 1)
			{
				transform.LookAt(wPosition, lookAtModVector3);
			}
			
			transform.position = Vector3.MoveTowards(transform.position, wPosition, diveSpeed* Time.deltaTime);
			
		}
		else
		{
			if(attacking)
			{
				// Runs on the first frame after attackEndTime passes. The target does not need an
				// ApplyDamage receiver.
				actualTarget.gameObject.SendMessage("ApplyDamage", new FDamage(1000), SendMessageOptions.DontRequireReceiver );
				attacking = false;
				
				
				chasing = false;
				climbing = true;
				// The climb point is fixed in world space, 100 units up and 100 along world +z
				// from where the attack ended. Climbing stops once the eagle is within
				// finalAttackDistance of it.
				climbPosition = transform.position + new Vector3(0,100,100);
				Debug.Log("Eagle Attack Ended");
			}
		}
		
		if(climbing)
		{
			wPosition = climbPosition;
			actualDist = Mathf.Abs((wPosition - transform.position).magnitude);
			
			
			transform.LookAt(wPosition, lookAtModVector3);
			
			transform.position = Vector3.MoveTowards(transform.position, wPosition, diveSpeed* Time.deltaTime);
			
			if(actualDist < finalAttackDistance && !attacking)
			{
				climbing = false;
			}
		}
	
	}
}
