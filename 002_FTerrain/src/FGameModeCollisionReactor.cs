/*
 * Reacts to the first trigger or physics contact, or to every one when multipleCollisions is set.
 * It can make its rigidbody dynamic, push it along the other object's forward axis, move itself
 * and its children to another layer and play a sound. It subscribes to the scene reset event so it
 * can be hit again after a reset.
 */
using UnityEngine;

public class FGameModeCollisionReactor : MonoBehaviour {
	public int scoreToAdd;
	
	public bool activateRigidbody;
	public bool addForceOnCollision;
	public bool onCollisionOnly;
	public float fixedForce = 10;
	public string targetLayer;
	private int originalLayer;
	private Transform[] childs;
	
	
	public FSound sound;
	public FGeneralSoundEmitter emitter;
	public bool needs_sound;
	private bool soundplayed;
	
	public bool multipleCollisions;
	bool collided;
	public bool requiresNonTriggerCollider;
	
	public void Awake()
	{
		originalLayer = gameObject.layer;
		// GetComponentsInChildren also returns this object's own transform, so the list covers the
		// whole hierarchy.
		childs = gameObject.GetComponentsInChildren<Transform>();
		GameController.onSceneReset+= SceneReset;
		
		if(emitter == null && needs_sound)
		{
			emitter = GetComponent<FGeneralSoundEmitter>();
		}
	}
	
	public void OnDestroy()
	{
		GameController.onSceneReset-= SceneReset;
	}
	
	public void OnTriggerEnter(Collider other)
	{
		if(!onCollisionOnly)
		{
			// When requiresNonTriggerCollider is set, only non-trigger colliders count; otherwise
			// any collider does.
			if(requiresNonTriggerCollider && !other.isTrigger || !requiresNonTriggerCollider)
			{
				HandleCollision(other, fixedForce, other.transform.forward);
			}
			
		}
	}
	
	public void OnCollisionEnter(Collision other)
	{
		// Physics contacts skip the onCollisionOnly and trigger-collider checks.
		HandleCollision(other.collider, fixedForce, other.transform.forward);
	}
	
	public void HandleCollision(Collider other, float force, Vector3 direction)
	{
		// Without multipleCollisions only the first hit reacts; collided is cleared by
		// SceneReset.
		if(!multipleCollisions && collided)
		{
			return;
		}
		collided = true;
		Debug.Log("FGameModeCollisionReactor    HandleCollision");
		if(activateRigidbody)
		{
			rigidbody.isKinematic = false;
		}
		if(rigidbody != null)
		{
			// With fixedForce 10, this adds a force of 10 along the other object's forward vector,
			// using the default force mode.
			rigidbody.AddForce( direction * force );
		}
		if(!string.IsNullOrEmpty(targetLayer))
		{
			SwitchLayer(LayerMask.NameToLayer(targetLayer));
		}
		
		if(needs_sound)
		{
			CutSound();
		}
	}
	
	
	
	
	public void CutSound()
	{
		// soundplayed is never cleared, not even by SceneReset, so the sound plays at most once in
		// this component's lifetime.
		if(!soundplayed)
		{
			emitter.Play(sound);
			soundplayed = true;
		}
	}
	
	public void SwitchLayer(int ly)
	{
		if(childs != null)
		{
			for (int i = 0; i < childs.Length; i++) {
				childs[i].gameObject.layer = ly;
			}
		}
		gameObject.layer = ly;
	}
	
	/// <summary>
	/// Restores kinematic state, original layers and the collided flag but not position.
	/// </summary>
	public void SceneReset()
	{
		if(activateRigidbody)
		{
			rigidbody.isKinematic = true;
		}
		collided = false;
		SwitchLayer(originalLayer);
	}
}
