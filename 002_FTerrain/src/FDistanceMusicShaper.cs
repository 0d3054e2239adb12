/*
 * Plays this object's sound once a collider enters its trigger and ties the volume to that
 * collider's distance. The sound stops when the volume climbs to stopStep or the collider leaves.
 * It stays silent while the music controller's playlist has not finished, or when a stored flag
 * read in Awake is true. Spawning the local player switches it off.
 */
using UnityEngine;

public class FDistanceMusicShaper : MonoBehaviour {
	
	public Transform player_pos;
	public Transform obj_pos;
		
	bool componentON = false;
	
	float distance;
	
	public float maxVolume;
	public float stopStep;
	
	public FGeneralSoundEmitter soundEmitter;
	
	public FMusicController musicController;
	
	bool eventsRegistered = false;
	
	bool secretStudioDiscovered = false;
	
	void Start () {
	}
	
	void RegisterEvents() {
		if (eventsRegistered) {
			return ;
		}
		
		GameController.onLocalPlayerSpawned += TurnOff;
		
		eventsRegistered = true;
	}
	
	void DeRegisterEvents() {
		if (!eventsRegistered) {
			return ;
		}
		
		GameController.onLocalPlayerSpawned -= TurnOff;
		
		eventsRegistered = false;
	}
	
	void Awake() {
		if (soundEmitter == null) {
			soundEmitter = GetComponent<FGeneralSoundEmitter>();
		}
		
		if (musicController == null)
		{
			musicController = GameObject.FindObjectOfType<FMusicController>();
		}
				
		// Starts muted so nothing is heard before the trigger fires.
		soundEmitter.SetVolume(0);
		
		if (!eventsRegistered) {
			RegisterEvents();
		}
		
		secretStudioDiscovered = FPlayerPrefs.GetBool("MH_FHCH_CP", true, true);
	}
	
	// Update is called once per frame
	void Update () {
		
		if (componentON) {
			if (player_pos) {
				distance = Vector3.Distance(player_pos.position, obj_pos.position);

				if(!soundEmitter.audioSource.isPlaying)
					soundEmitter.Play();


				// modValue is maxVolume minus one hundredth of the distance, e.g. 1 − 30 × 0.01 =
				// 0.7. The source's real volume is that times the layer volume, so approaching the
				// object raises it until the stop check below trips.
				soundEmitter.SetVolume(maxVolume - (distance * 0.01f));

				if(soundEmitter.audioSource.volume >= stopStep)
				{
					soundEmitter.Stop();
					componentON = false;
				}
			}
		}
	}
	
	
	void OnTriggerEnter(Collider coll) {
		if (musicController != null && musicController.playlist!=null && !musicController.playlist.finished) return ;
		
		if (secretStudioDiscovered)
			return ;
		
		if (coll) {
			player_pos = coll.transform;
			componentON = true;
		}
	}
	
	void OnTriggerExit(Collider coll) {
		componentON = false;
		soundEmitter.Stop();
	}
	
	void OnDestroy() {
		DeRegisterEvents();
	}
	
	void TurnOff() {
		componentON = false;
	}
}
