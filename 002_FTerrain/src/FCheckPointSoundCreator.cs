/*
 * Plays a sound for the local player each time the game mode reports a new checkpoint. Hits that
 * come close together step through soundSpans, and a pause restarts from the first entry.
 * CheckPointReached starts a timed cycle and PlaySound picks the entry. Update measures the time
 * since the last sound and ends the cycle once that passes maxtime. coinReached is a separate
 * entry point that replays one chosen entry and raises its pitch on quick repeats.
 */
using UnityEngine;
using System;

[Serializable]
[RequireComponent(typeof(FGeneralSoundEmitter))]  
public class FCheckPointSoundCreator : MonoBehaviour {
	public FSound[] soundSpans;
	public FGeneralSoundEmitter emitter;

	int soundIndex;
	
	float startTime;
	float elapsedTime;
	
	bool cycleinprogress;

    /// <summary>
    /// Id of the last checkpoint that played a sound, so repeated reports of the same checkpoint
    /// stay silent.
    /// </summary>
    int last_id = -1;

	public float maxtime;
	public float timeSpan;
	
	public bool singleSound;
	public bool debug;
	
	private bool eventsRegistered;
	
	public bool isCoin;
	public float coinMaxPitch;
	
	void Awake() {
	}
	
	void Start() {	
		if (emitter == null) {
			emitter = GetComponent<FGeneralSoundEmitter>();	
		}
		RegisterEvents();	
	}
	
	void RegisterEvents() {
		if (eventsRegistered) {
			return ;
		}
		
		if (GameController.gameMode != null) {
			GameController.gameMode.onCheckpointReached += CheckPointReached;
		}
		
		eventsRegistered = true;
	}
	
	void DeRegisterEvents() {
		if (!eventsRegistered) {
			return ;
		}
		
		if (GameController.gameMode != null) {
			GameController.gameMode.onCheckpointReached -= CheckPointReached;
		}
		
		eventsRegistered = false;
	}
	
	
	
	public void CheckPointReached(FPlayer player, int id) {
        if (!cycleinprogress && !singleSound)
		{
			startTime = Time.time;
			
			cycleinprogress = true;	
		}
        if (player != null && player.isLocal && id != last_id)
        {
            PlaySound();
            last_id = id;
        }
	}
	
	public void coinReached(int cId) {
		// Coins within maxtime of each other raise the pitch by 0.025 per coin while it is at or
		// below coinMaxPitch: with 1.1 it climbs 1.0, 1.025 and so on, and can end at 1.125. A
		// coin after the cycle lapsed resets it to 1.
		if (cId <= soundSpans.Length-1) {
			if (cycleinprogress) {
				if (soundSpans[cId].pitch <= coinMaxPitch) {
					soundSpans[cId].pitch += 0.025f;	
				}				
				startTime = Time.time;
			}
			
			if (!cycleinprogress) {
				cycleinprogress = true;
				soundSpans[cId].pitch = 1f;
				startTime = Time.time;
			}
			
			emitter.Play(soundSpans[cId]);
		}		
	}
	
	void PlaySound() {
		if (singleSound) {
			emitter.Play(soundSpans[0]);
			return ;
		}
		
		// elapsedTime is refreshed only by Update during a cycle, so after a lapse it still holds
		// a value above maxtime. With three entries hit quickly, entries 0, 1 and 2 play and the
		// index wraps to 0.
		if (elapsedTime <= timeSpan) {
			emitter.Play(soundSpans[soundIndex]);	
			startTime = Time.time;
			if (soundIndex < soundSpans.Length-1) {
				soundIndex++;
			} else {
				soundIndex = 0;
				return ;
			}
		} else {
			soundIndex = 0;
			emitter.Play(soundSpans[soundIndex]);	
			startTime = Time.time;
		}
	}
	
	void Update () {	
				
		if (cycleinprogress && !singleSound) {
			elapsedTime = Time.time - startTime;
			
			
			// While a cycle runs, index 0 is moved to 1, so after a wrap the next quick checkpoint
			// plays the second entry.
			if (soundIndex == 0) {
				soundIndex = 1;
			}
			
			if (elapsedTime > maxtime) {
				cycleinprogress = false;
			}
		}
		
		if (isCoin && cycleinprogress)
		{
			elapsedTime = Time.time - startTime;
			
			if (elapsedTime > maxtime) {
				cycleinprogress = false;
			}
		}
		
		if (debug) {
			debug = false;	
		}
	}
	
	void OnDestroy() {
		DeRegisterEvents();
	}
}
