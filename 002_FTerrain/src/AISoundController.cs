/*
 * Plays a character's footstep, shot and reload sounds through two audio sources, which it
 * registers with the effects layer of FMainAudioController on Start and deregisters on destroy. A
 * foot collision looks up a clip by physic material and foot type, moves the feet source to the
 * contact point and plays it, limited to one step every maxTime seconds. Before each play, the
 * source's volume is taken from the effects layer.
 */
using UnityEngine;

public class AiSoundController : MonoBehaviour {
	
	public AudioSource feetsAudioSource;
	public AudioSource weaponAudioSource;
	
	public FootPhysicsMaterialSound[] physicsMaterials;
	
	public float startTime;
	public float maxTime;
	public float elapsedTime;
	public AudioClip shootSound;
	public AudioClip reloadSound;
	
	/// <summary>
	/// Loop counter for GetSoundMaterial, kept as a field rather than a local.
	/// </summary>
	private int i;
	
	void Start () {
		
		FMainAudioController.RegisterAudioSource(FAudioLayer.Effects, feetsAudioSource);
		FMainAudioController.RegisterAudioSource(FAudioLayer.Effects, weaponAudioSource);
				
	}
	
	void Update () {
		
	}
		
	public void FootCollision (FootType type, PhysicMaterial material, Vector3 position) {
		
		AudioClip clip = GetSoundMaterial(material, type);
		
		if(clip == null){
			return;
		}
		
		if(feetsAudioSource != null){			
			
			//set volume before play
			feetsAudioSource.volume = FMainAudioController.GetLayerPrototype(FAudioLayer.Effects).GetVolume();
			feetsAudioSource.transform.position = position;
							
			feetsAudioSource.clip = clip;			
			
			// Throttle: a step plays only once Time.time reaches elapsedTime. With maxTime 0.3, a
			// step at 1.0 plays and moves elapsedTime to 1.3, a step at 1.2 is skipped, and one at
			// 1.35 plays.
			startTime = Time.time;			
			if(startTime >= elapsedTime){
				elapsedTime = Time.time + maxTime;
				feetsAudioSource.Play();	
			}
		}
				
	}
	
	public AudioClip GetSoundMaterial(PhysicMaterial mat, FootType fT){
		
		// Linear scan where the first entry whose material matches wins and null entries are
		// skipped; with no match it returns null, so FootCollision plays nothing.
		for (i = 0; i < physicsMaterials.Length; ++i) {
			if( physicsMaterials[i] != null && physicsMaterials[i].material == mat){
				return physicsMaterials[i].GetClip(fT);
			}
		}
		
		return null;
	}
	
	public void Shoot () {
		
		// Does nothing without an assigned clip; otherwise it replaces whatever clip the weapon
		// source held.
		if(shootSound){
		weaponAudioSource.clip = shootSound;
		
		//set volume before play
		weaponAudioSource.volume = FMainAudioController.GetLayerPrototype(FAudioLayer.Effects).GetVolume();
	
		weaponAudioSource.Play ();
		}
	}
	
	public void Load () {
		
		if(reloadSound){
		weaponAudioSource.clip = reloadSound;
		
		//set volume before play
		weaponAudioSource.volume = FMainAudioController.GetLayerPrototype(FAudioLayer.Effects).GetVolume();
		
		weaponAudioSource.Play ();
		}
	}
	
	void OnDestroy(){
		
		FMainAudioController.DeRegisterAudioSource(FAudioLayer.Effects, feetsAudioSource);
		FMainAudioController.DeRegisterAudioSource(FAudioLayer.Effects, weaponAudioSource);		
		
	}
	
}
