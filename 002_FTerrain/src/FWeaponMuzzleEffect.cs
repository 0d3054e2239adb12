/*
 * Places and emits a muzzle-flash particle burst at a weapon's fire point, through a
 * ParticleSystem, a legacy ParticleEmitter or both. FWeaponBase calls Setup once and then Fire for
 * each shot.
 */
using System;
using UnityEngine;

public class FWeaponMuzzleEffect : MonoBehaviour
{
	public ParticleEmitter particleEmitter;
	public ParticleSystem particleSys;
	public Vector2 emissionRange = new Vector2(15, 25);
	Transform c_particle_tr = null;
	float aEmission;

	FWeaponBase weapon;
	Rigidbody cRigidbody;

	/// <summary>
	/// Uses the vehicle's rigidbody when the weapon has a controller, so emitter particles inherit
	/// the vehicle's velocity; otherwise Start uses this object's rigidbody.
	/// </summary>
	public virtual void Setup(FWeaponBase wp) {
		weapon = wp;
		if(wp.controller!=null) {
			cRigidbody = wp.controller.rigidbody;
		}
	}

	public virtual void Start()
	{
		if(cRigidbody==null) cRigidbody = rigidbody;
		
		if(particleSys==null && particleEmitter==null)
		{
			particleSys = gameObject.GetComponent<ParticleSystem>();
			particleEmitter = gameObject.GetComponent<ParticleEmitter>();
		}
		
		if(particleSys!=null) {
			c_particle_tr = particleSys.transform;
		}
		if(particleEmitter!=null) {
			c_particle_tr = particleEmitter.transform;
		}
	}
	
	public virtual void Fire(Vector3 pos, Vector3 dir) 
	{
		if(c_particle_tr) {
			c_particle_tr.position = pos;
			c_particle_tr.rotation = Quaternion.LookRotation(dir);
		}
		
		// Picks a random count within emissionRange and rounds it; for example, 19.6 emits 20
		// particles.
		aEmission = UnityEngine.Random.Range(emissionRange.x, emissionRange.y);
		
		if(particleSys) particleSys.Emit(Mathf.RoundToInt(aEmission));
		
		if(particleEmitter)
		{
			particleEmitter.Emit(Mathf.RoundToInt(aEmission));
			particleEmitter.worldVelocity = cRigidbody.velocity;
		}
	}
}
