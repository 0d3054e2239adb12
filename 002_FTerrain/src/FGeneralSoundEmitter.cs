/*
 * Wraps one AudioSource so it plays at its audio layer's volume. It registers the source with the
 * main audio controller and can load clips by name from a resource library. SetVolume stores a
 * multiplier that is applied on top of the layer volume. Play uses the attached source, or borrows
 * a pooled one when none is attached, and Internal_Stop hands that one back; Stop can fade first.
 * Registration waits until the main controller reports ready and is retried from Update; teardown
 * runs on disable or before a scene load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



public class FGeneralSoundEmitter : MonoBehaviour {
	
	public AudioSource audioSource = null;
	public FAudioLayer layer;
	public bool needs_fade_out;
	public float fade_out_time;
	
	public float default_vol;
	
	public bool fading;

    public bool overridable=true;
	/// <summary>
	/// Set once the source is registered with FMainAudioController; Play(FSound) does nothing until
	/// it is.
	/// </summary>
	bool registered = false;
	bool setup = false;
	/// <summary>
	/// Multiplier on the layer volume: a layer volume of 0.8 and modValue 0.5 give a source volume
	/// of 0.4.
	/// </summary>
	public float modValue = 0f;
	
	float oldPitch=1f;
	
	public bool needs_random_play;
	public float max_play_time;
	public bool plays_at_start = false;
	
	public bool needs_load = false;
	public string sound_name;
	AudioClip clip;
	
	
	public string wantedLibraryName; 
	public FResourceLibrary resourceLibrary;
	
	public bool disableAfterPlay;
	
	/// <summary>
	/// Pooled source borrowed when no AudioSource is attached; while it is held, audioSource points
	/// at its AudioSource.
	/// </summary>
	FMainAudioController.TempAudioSource tempAudioSource;
	
	/// <summary>
	/// Source settings saved before a sound's own settings are applied; Internal_Stop restores loop
	/// and pitch from them.
	/// </summary>
	private bool oldLoop;
	private float oldmindistance;
	private float oldmaxdistance;
	private float oldDoppler;
	private float start_time;
	private float play_time;
	
	void OnEnable()
	{
        // Subscribes so teardown also happens before a scene load; COnDestroy unsubscribes, and
        // OnEnable subscribes again if the component is re-enabled.
        MainController.onWillLoadScene += COnDestroy;

        if (string.IsNullOrEmpty(wantedLibraryName))
        {
            wantedLibraryName = "General Sound Library";
        }
		if (audioSource == null) {		
			audioSource = gameObject.GetComponent<AudioSource>();			
		}
		 GeneralSoundEmitterSetup();
		
	}
	
	void GeneralSoundEmitterSetup () {		
		// Nothing is registered before the controller is ready; Update and Play call this again
		// later.
		if (!FMainAudioController.ready) {			
			return ;	
		}
		
		if (!audioSource) {
			return ;
		}
		
		FMainAudioController.RegisterAudioSource(layer, audioSource, this);
		
		registered = true;	
		

	}
	
	/// <summary>
	/// Shared teardown for disable and scene load. It stops coroutines, ending any fade, then
	/// deregisters, unloads a loaded clip, drops the source reference and returns a borrowed pooled
	/// source.
	/// </summary>
	void COnDestroy()
	{
        MainController.onWillLoadScene -= COnDestroy;

        StopAllCoroutines();
		if (registered) {
			FMainAudioController.DeRegisterAudioSource(layer, audioSource);
		}
			
		UnloadClip();
		audioSource = null;
		if (tempAudioSource) {
			tempAudioSource.Dispose();
		}
	}
	
	void OnDisable() {
		COnDestroy();
	}
	
	void GetLibrary()
	{
		resourceLibrary = FResourceLibraryMono.GetLibraryByName(wantedLibraryName);
	}
	
	void Start()
	{
		if(plays_at_start)
			Play();
	}	
	
	
	public float GetVolume() {
		return FMainAudioController.GetLayerPrototype(layer).GetVolume() * modValue;
	}

	public void SetVolume(float volume) {
		modValue = volume;
		if (audioSource != null) {
			audioSource.volume = GetVolume();
		}
	}
	
	/// <summary>
	/// Wraps the clip in a new FSound and also switches this emitter's layer, which later volume
	/// lookups use.
	/// </summary>
	public void Play(AudioClip cp, FAudioLayer l, bool lp = false) {
		FSound s = new FSound();
		s.clip = cp;
		layer = l;
		s.loop = lp;
		Play(s);
	}
	
	public AudioSource PlayAndGetAudioSource(AudioClip cp, FAudioLayer l, bool lp = false){
		Play(cp, l, lp);
		return GetAudioSource();
	}
	
	public AudioSource GetAudioSource() {
		return audioSource;	
	}
	
	public void Play(FSound sound){
		if (!enabled)
			return ;
		
		// audioSource is null then use a temporary audio source
		if(!audioSource){
			tempAudioSource = FMainAudioController.TempAudioSource.Allocate();
			if(tempAudioSource){
				audioSource = tempAudioSource.audio;
				tempAudioSource.pool.PoolEnable(Vector3.zero, Quaternion.identity, true, transform);
			}else{
				Debug.LogError("Could not allocate temp audio source!");
				return ;
			}
			
		}
		
		if (!registered) {
			GeneralSoundEmitterSetup();
			if (!registered) {
				return ;	
			}
		}
		
		
		
		
		// if a sound is playing and this emitter is not overridable then forget 
		// about playing this
		if(audioSource.isPlaying && !overridable)
			return ;

		// Sounds flagged for loading get their clip from the library by name; Load unloads any
		// clip loaded earlier first.
		if (sound.needs_FResLoad) {
			GetLibrary();
			Load(sound);
		}
		
	    if (sound != null)
        {
            if (sound.clip != null)
            {
				if (fading) {
					StopFading();	
				}

               
                // Snapshot taken before ApplySettingsToAudioSource overwrites these values.
                oldLoop = audioSource.loop;
				oldPitch = audioSource.pitch;
				oldmindistance = audioSource.minDistance;
				oldmaxdistance = audioSource.maxDistance;
				oldDoppler = audioSource.dopplerLevel;
				
                sound.ApplySettingsToAudioSource(audioSource);

                SetVolume(sound.volume);

                if (!needs_random_play)
                {
					audioSource.Play();
                }
                else
                {
                    // Random delay between half and all of max_play_time, e.g. 2.5 to 5 seconds
                    // for 5. The same delay is added to the unload and disable timers below.
                    play_time = UnityEngine.Random.Range(max_play_time / 2f, max_play_time);
                    audioSource.PlayDelayed(play_time);
                }
                // Non-looping loaded clips are unloaded once they have had time to finish; looping
                // ones get no timer here.
                if (sound.needs_FResLoad && !sound.loop)
                {
                    CancelInvoke("UnloadClip");
                    Invoke("UnloadClip", sound.clip.length + play_time);
                }
                // Disable turns the component off, which runs OnDisable and so the full teardown
                // in COnDestroy.
                if (disableAfterPlay)
                {
                    Invoke("Disable", sound.clip.length + play_time);
                }

            }
                
        }
				
	}
	
	public void Play() {
		
		if (!enabled)
		{
			return ;
		}
		if (fading) {
			StopFading();	
		}
		if (audioSource == null) {
			Debug.LogWarning(this + " nothing to play.");
			return ;
		}
			
		oldLoop = audioSource.loop;
		oldPitch = audioSource.pitch;
		
		// This path always plays at the full layer volume (modValue 1).
		SetVolume(1f);
		
		if (needs_random_play) {
			play_time = UnityEngine.Random.Range(max_play_time / 2f, max_play_time);
		}
		if (needs_load) {
			GetLibrary();
			Load();
			audioSource.clip = clip;
			if (!audioSource.loop) {
				CancelInvoke("UnloadClip");
				Invoke("UnloadClip", clip.length + play_time);
			}
			if(disableAfterPlay)
				{
					Invoke("Disable", clip.length + play_time);
				}
		}
		
		if (!needs_random_play) {
			audioSource.Play();	
		}
		else
		{
			audioSource.PlayDelayed(play_time);
		}
		
	}
	
	public void Load() {
		if (clip == null) {
			if (string.IsNullOrEmpty(sound_name)) {
				return ;
			}
			if (resourceLibrary != null)
				clip = resourceLibrary.Load(sound_name) as AudioClip;
		}
	}
	
	public void UnloadClip() {
		if (clip != null) {			
			if (audioSource != null) {
				audioSource.Stop();
				audioSource.clip = null;			
			}
			if (resourceLibrary != null)
				resourceLibrary.Unload(clip.name);
			clip = null;
			CancelInvoke("UnloadClip");
		}
	}
	
	public void Load(FSound sound) {
		// Loads only when the requested clip differs from the one already held, so replaying the
		// same sound reuses it.
		if (resourceLibrary != null && (clip == null || sound.clip != clip)) {
			if (clip != null) {
				UnloadClip();
			}
			sound.clip = resourceLibrary.Load(sound.name) as AudioClip;
			clip = sound.clip;
		}
	}
	
	/// <summary>
	/// Plays only when nothing is currently playing, unlike Play, which restarts the source.
	/// </summary>
	public void RemotePlay()
	{
		if (audioSource && audioSource.isPlaying)
		{
			return ;
		}
		Play();
	}
	
	public void Stop() {
		if (needs_fade_out) {
			StartCoroutine(Fadeout());
		}
		else
		{
			Internal_Stop();
		}
	}
	
	IEnumerator Fadeout() {
		fading = true;
		if (audioSource != null) {
			// MoveTowards lowers the volume by fade_out_time per second: from 1 at rate 2 it takes
			// about 0.475 seconds to reach the 0.05 cutoff.
			while(audioSource.volume > 0.05f) {
				audioSource.volume = Mathf.MoveTowards(audioSource.volume, 0, fade_out_time * Time.deltaTime);
				yield return null;
			}	
		}
		
		FadeFinish();
	}
	
	void StopFading() {
		// Stopping all coroutines ends a running Fadeout; FadeFinish then stops the source at
		// once.
		StopAllCoroutines();
		FadeFinish();
	}
	
	void FadeFinish() {
		fading = false;
		Internal_Stop();
	}
	
	void Internal_Stop() {
		if (audioSource != null)
		{
			audioSource.Stop();
			// Restores the layer-based volume that a fade may have lowered.
			audioSource.volume = GetVolume();

			if (needs_load && audioSource.loop)
			{
				UnloadClip();
			}
			audioSource.loop = oldLoop;
			audioSource.pitch = oldPitch;
		}
		
		// A borrowed pooled source goes back to the pool and the reference is cleared, so the next
		// Play borrows again.
		if (tempAudioSource) {
			tempAudioSource.Dispose();
			audioSource = null;
		}
	}
	
	void Update () {
		
		// While time is frozen the volume is re-applied every frame; with modValue 0 the plain
		// layer volume is used instead of zero.
		if (Time.timeScale == 0f && audioSource)
		{
			if (modValue != 0f)
			{
				audioSource.volume = GetVolume();
			}
			else
			{
				audioSource.volume = FMainAudioController.GetLayerPrototype(layer).GetVolume();
			}
		}
		
		if (!registered) {
			GeneralSoundEmitterSetup();
		}	
	}
	
	void Disable()
	{
		enabled = false;
	}

}
