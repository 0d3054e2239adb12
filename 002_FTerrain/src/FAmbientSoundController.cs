/*
 * Plays ambient sounds from the library that covers the current time of day, using a fixed pool of
 * AudioSources. While started, Update polls each sound's Check, gives Ready sounds a free pooled
 * source, releases stopped ones and fades Fade ones. It then sets each playing source's volume to
 * its reference volume times a smoothed master volume, the Ambiental layer volume and an optional
 * camera-height factor. DayTimeChanged swaps the active library, and StopSound, ResetClips and
 * OnWillLoadScene stop the pool and unload clips. Start fetches the layer, registers the pool and
 * numbers its sources before playback can begin.
 */
using UnityEngine;

public class FAmbientSoundController :  MonoBehaviour
{
	/// <summary>
	/// Pool of sources; Start numbers them by index, and a fading sound finds its pool entry
	/// through that id.
	/// </summary>
	public FAudioSource[] audio_sources;
    public AmbientSoundLibrary[] soundLibraries;
	/// <summary>
	/// Active library, chosen by DayTimeChanged from soundLibraries; cleared when none covers the
	/// current time.
	/// </summary>
	public AmbientSoundLibrary soundLibrary;

    public bool started=false;
	public FAudioLayerPrototype ambientalLayer;
	public bool debugFadeOut;
	public bool debugFadeIn;

	public float generalVolume;
	float masterVolume;

    private bool eventsRegistered=false;

    public bool startsDisabled=false;
	
	public bool heightDependent = false;
	public bool reversedheightDependent = false;

	int i = 0;
	int a = 0;

	float actualTime;
	/// <summary>
	/// Prevents Check from starting while a pass is already in progress.
	/// </summary>
	bool checking = false;
	public float ambientalWindMinHeight;
	public float ambientalWindMaxHeight;
	/// <summary>
	/// Height factor in [0, 1] from the camera height; stays 1 when neither height option is set.
	/// </summary>
	float heightVolMod=1f;
	int b=0;
	protected float volumeFadeSpeed = 1f;
	/// <summary>
	/// Target that masterVolume moves toward at volumeFadeSpeed per second.
	/// </summary>
	protected float wantedVolume;

	public float layerVolume;
	/// <summary>
	/// Binds the sound to the first pooled source that exists and is not playing, sharing that
	/// AudioSource and pool id with the sound's own audio_source. A sound that already holds a
	/// source is left alone, and if no source is free it stays unbound. refVolume takes the sound's
	/// volume, which Update scales every frame.
	/// </summary>
	public void PlayClip(FAmbientSound sound)
	{
		if (sound.audio_source.source != null)
		{
			return;
		}
		
		for (i = 0; i < audio_sources.Length; i++)
		{
			if (audio_sources[i].isAvailable())
			{
				sound.audio_source.source = audio_sources[i].source;
				sound.audio_source.id = audio_sources[i].id;
				audio_sources[i].refVolume = sound.volume;
				audio_sources[i].source.clip = sound.clip;
				audio_sources[i].source.loop = sound.loop;
				audio_sources[i].source.pan = sound.pan;
				audio_sources[i].source.pitch = sound.pitch;
				if (sound.clip != null){audio_sources[i].source.Play();}
				break;
			}
		}
	}

	/// <summary>
	/// Same pool search as PlayClip, but the sound is not bound and pitch is not set, so the
	/// controller cannot later fade or release it through the sound.
	/// </summary>
	public void PlayWindClip(FAmbientSound sound)
	{
		for (i = 0; i < audio_sources.Length; i++)
		{
			if (audio_sources[i].isAvailable())
			{	
				audio_sources[i].refVolume = sound.volume;
				audio_sources[i].source.clip = sound.clip;
				audio_sources[i].source.loop = sound.loop;
				audio_sources[i].source.pan = sound.pan;
				if (sound.clip != null){audio_sources[i].source.Play();}
				break;
			}
		}
	}

	private void Check ()
	{
		if(checking || ambientalLayer == null){return;}

		checking = true;
        // Read once per pass; Update reuses it for every source.
        layerVolume = ambientalLayer.GetVolume();

		for(a = 0; a < soundLibrary.soundLibrary.Length; a++ )
		{
			if (soundLibrary.soundLibrary[a].Check() == FAmbientSound.state.Ready)
            
			{
                if (soundLibrary.soundLibrary[a].clip != null)
                {
                    PlayClip(soundLibrary.soundLibrary[a]);
                }
                else
                {
                    Debug.Log("FAmbientSoundController --- CLIP IS NULL!!!!" + soundLibrary.soundLibrary[a].name);
                }

				if (soundLibrary.soundLibrary[a].needs_send_message)
				{
					if (soundLibrary.soundLibrary[a].message != null)
					{
						soundLibrary.soundLibrary[a].message.Communicate();
					}
				}
			}
			else if (soundLibrary.soundLibrary[a].Check() == FAmbientSound.state.NotReady)
			{
				// NotReady with a stopped source frees the pool source and unloads the clip unless
				// it is marked permanent.
				if (soundLibrary.soundLibrary[a].audio_source.source != null &&
				    soundLibrary.soundLibrary[a].audio_source.source.isPlaying == false)
				{
					soundLibrary.soundLibrary[a].audio_source.source.clip = null;	
					soundLibrary.soundLibrary[a].audio_source.source = null;
					soundLibrary.soundLibrary[a].UnloadClip();
				}
			}
			else if (soundLibrary.soundLibrary[a].Check() == FAmbientSound.state.Fade )
			{
				// Lowers the matching pool entry's refVolume each frame until its volume reaches
				// 0.02 or below, when the source is stopped.
				for(int k= 0; k < audio_sources.Length; k++)
				{
					if (soundLibrary.soundLibrary[a].audio_source.id == audio_sources[k].id)
					{
						audio_sources[k].FadeOut();
					}
				}
			}
		}
		checking = false;
	}
	
	public virtual void Update()
	{	
		if (started)
		{
		   // Example with min 10 and max 100: height 50 gives 1 - 0.5 = 0.5, height 5 is clamped
		   // to 10 giving 0.9, and above 100 gives 0. The reversed option yields the clamped
		   // fraction itself, and it wins when both flags are set because it is written last.
		   if (heightDependent && (bool)GameController.actualFCamera)
		   {
				heightVolMod = 1f - (Mathf.Clamp(GameController.actualFCamera.currentHeightFromGround, ambientalWindMinHeight, ambientalWindMaxHeight) / ambientalWindMaxHeight);
		   }	
		
 		  if (reversedheightDependent && (bool)GameController.actualFCamera)
		  {
				heightVolMod = (Mathf.Clamp(GameController.actualFCamera.currentHeightFromGround, ambientalWindMinHeight, ambientalWindMaxHeight) / ambientalWindMaxHeight);
	 		}
		 		
		 	// The fade halts within 0.02 of the target, so masterVolume can settle up to 0.02 away
		 	// from it.
		 	if (Mathf.Abs(masterVolume - wantedVolume) > 0.02f)
            {
               masterVolume = Mathf.MoveTowards(masterVolume, wantedVolume, volumeFadeSpeed * Time.deltaTime);
            }

            if (soundLibrary != null && soundLibrary.soundLibrary != null && soundLibrary.soundLibrary.Length > 0)
			{
				Check();
			}

			// Only playing sources get volume updates; idle ones keep whatever volume they last
			// had.
			for (i = 0; i < audio_sources.Length; i++)
			{
				if (!audio_sources[i].isAvailable())
				{
					audio_sources[i].SetMasterVolume(masterVolume * layerVolume * heightVolMod);
				}
			}

            // A fade to 0 ends by stopping the pool and unloading every clip, so playing again
            // needs StartSound or a trigger method.
            if (masterVolume <= 0.02f && started)
            {
                StopSound();
            }
		}
		
		if (debugFadeOut)
		{
			debugFadeOut = false;
            FadeVolumeTo(0f, 2.5f);
        }
        if (debugFadeIn)
		{
			debugFadeIn = false;
            FadeVolumeTo(generalVolume, 2.5f);
		}
	}

    void Awake()
    {
        RegisterEvents();
    }

    void Start()
    {
        for (int i = 0; i < soundLibraries.Length; i++)
        {
            soundLibraries[i].SetupFResourcesLibrary();

            if (soundLibraries[i] != null)
            {
                for (int k = 0; k < soundLibraries[i].soundLibrary.Length; k++)
                {
                    if (soundLibraries[i].soundLibrary[k] != null)
                    {
                        soundLibraries[i].soundLibrary[k].MessageSetup();
                    }
                }
            }
        }

		// Master and wanted volume start equal, so playback begins at generalVolume with no
		// fade-in.
		masterVolume = generalVolume;
        wantedVolume = masterVolume;

        ambientalLayer = FMainAudioController.GetLayerPrototype(FAudioLayer.Ambiental);
        RegisterSources();

		// Ids must be set before any PlayClip, because fading matches sounds to pool entries by
		// id.
		SetupAudioSourcesIds ();
		
		if(!startsDisabled)
			StartSound ();
    }

	void SetupAudioSourcesIds()
	{
		for (int k= 0; k < audio_sources.Length; k++)
		{
			audio_sources[k].id = k;
		}
	}

    void RegisterSources()
    {
        for (b = 0; b < audio_sources.Length; b++)
        {
            FMainAudioController.RegisterAudioSource(FAudioLayer.Ambiental, audio_sources[b].source);
        }
    }

	void OnDestroy()
	{
        for (b = 0; b < audio_sources.Length; b++)
        {
            FMainAudioController.DeRegisterAudioSource(FAudioLayer.Ambiental, audio_sources[b].source);
        }

	    DeRegisterEvents();
    }

    public void StartSound()
    {
        started = true;
    }

    /// <summary>
    /// Stops and empties every pool source and resets clips in all libraries; with started false,
    /// Update stops polling until a restart.
    /// </summary>
    public void StopSound()
    {
        started = false;
        
        for (i = 0; i < audio_sources.Length; i++)
        {
            audio_sources[i].source.Stop();
            audio_sources[i].source.clip = null;
        }

        UnloadAllClips();
    }

    public void ResetClips()
    {
        if (soundLibrary != null && soundLibrary.soundLibrary != null && soundLibrary.soundLibrary.Length > 0)
        {
            for (int i = 0; i < soundLibrary.soundLibrary.Length; i++)
            {
                soundLibrary.soundLibrary[i].ClipReset();
            }
        }
    }

	/// <summary>
	/// Writes volumes directly; while started, Update overwrites them for playing sources on its
	/// next pass.
	/// </summary>
	public void SetVolume(float vol)
	{
		for (i = 0; i < audio_sources.Length; i++)
		{
			audio_sources[i].source.volume = vol;
		}
	}

    public void FadeVolumeTo(float vol, float speed)
    {
        wantedVolume = vol;
        volumeFadeSpeed = speed;
    }

    /// <summary>
    /// Keeps the current library while its range still contains the time of day. Otherwise the
    /// first library in soundLibraries whose range contains it replaces the current one, after the
    /// old one is stopped and reset, and playback resumes unless startsDisabled is set. If none
    /// matches, the current library is stopped, reset and cleared.
    /// </summary>
    public void DayTimeChanged()
    {
        if (soundLibrary != null && soundLibrary.soundLibrary != null && soundLibrary.soundLibrary.Length > 0 && soundLibrary.dayTime.TimeInRange(FDaytime.TimeOfDay))
        {
            return;
        }

        for (int i = 0; i < soundLibraries.Length; i++)
        {
            if (soundLibraries[i].dayTime.TimeInRange(FDaytime.TimeOfDay))
            {
                if (soundLibrary != null && soundLibrary.soundLibrary != null && soundLibrary.soundLibrary.Length > 0)
                {
                    StopSound();
                    ResetClips();
                }

                soundLibrary = soundLibraries[i];

               if (!startsDisabled)
				  started = true;
                return;

            }
        }

        if (soundLibrary != null && soundLibrary.soundLibrary != null && soundLibrary.soundLibrary.Length > 0)
        {
            StopSound();
            ResetClips();
            soundLibrary = null;
        }
    }

    /// <summary>
    /// Resets the active library and then every library's sounds, so inactive libraries also
    /// release their clips.
    /// </summary>
    void UnloadAllClips()
    {
        ResetClips();
        for (int i = 0; i < soundLibraries.Length; i++)
        {
            for (int k = 0; k < soundLibraries[i].soundLibrary.Length; k++)
            {
                soundLibraries[i].soundLibrary[k].ClipReset();
            }
        }
    }

    /// <summary>
    /// Like StopSound, but it skips missing sources and leaves started unchanged.
    /// </summary>
    void OnDestroyUnload()
    {
        for (int i = 0; i < audio_sources.Length; i++)
        {
            if (audio_sources[i] != null && audio_sources[i].source != null)
            {
                if (audio_sources[i].source.isPlaying)
                {
                    audio_sources[i].source.Stop();
                }
                audio_sources[i].source.clip = null;
            }
        }

        UnloadAllClips();
    }

    void RegisterEvents()
    {
        if (eventsRegistered == false)
        {
            MainController.onWillLoadScene += OnWillLoadScene;
            FDaytime.onDaytimeUpdate += DayTimeChanged;
            
            eventsRegistered = true;
        }
    }

    void DeRegisterEvents()
    {
        if (eventsRegistered == true)
        {
            MainController.onWillLoadScene -= OnWillLoadScene;
            FDaytime.onDaytimeUpdate -= DayTimeChanged;
            eventsRegistered = false;
        }
    }

    /// <summary>
    /// Clearing startsDisabled also lets later day-time changes restart playback.
    /// </summary>
    void TriggeredPlay()
    {
        startsDisabled = false;
        ResetClips();
        StartSound();
    }

    void TriggeredStop()
    {
        startsDisabled = true;
        StopSound();
    }
    
    /// <summary>
    /// Only starts the fade; Update performs the actual stop once masterVolume falls to 0.02.
    /// </summary>
    public void TriggeredStopWithFade()
    {
        startsDisabled = true;
        FadeVolumeTo(0f, 2.5f);
    }

    /// <summary>
    /// Fades in from the current masterVolume, usually near 0 after a faded stop.
    /// </summary>
    public void TriggeredStartWithFade()
    {
        TriggeredPlay();
        FadeVolumeTo(generalVolume, 2.5f);
    }

	public void OnWillLoadScene()
	{
		OnDestroyUnload ();
	}

}
