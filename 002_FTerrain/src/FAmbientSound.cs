/*
 * Describes one ambient sound and decides when it should play. Check is polled from
 * FAmbientSoundController's Update and answers Ready, Fade or NotReady from its timers, loading
 * the clip by name through FResourceLibrary when needed. Setup draws the randomized wait, volume,
 * pan, pitch and duration, and Check reruns it after each Ready so every play gets fresh values
 * for the enabled options. The controller binds a pooled source into audio_source, and ClipReset
 * and UnloadClip release source and clip again.
 */
using UnityEngine;
using System;

[Serializable]
public class FAmbientSound
{	
	public string name;
	public AudioClip clip;
	public int id;
	
	public float volume;
	public bool randomizeVolume = false;
	public float minVolume = 0.1f;
	public float maxVolume;
	public bool loop;
	public bool fixed_duration=false;
	/// <summary>
	/// Length of one fixed-duration play before fading, drawn from [min_duration, max_duration] in
	/// Setup.
	/// </summary>
	private float duration_time;
	public float min_duration;
	public float max_duration;
	 
	/// <summary>
	/// Wait in seconds, added to actualTime, before the next play.
	/// </summary>
	public float mytime;
	public bool randomizeTime = false;
	public float minTime = 0.1f;
	public float maxTime;
	public float pan=0;
	public bool randomizePan = false;
	public bool randomizePitch=false;
	public float minPitch;
	public float maxPitch;

	public bool started = false;

	public bool played;
	public FAudioSource audio_source;

	public FGeneralObjMessageHandler message;
	public bool needs_send_message;

	private bool setupped = false;
	public bool loading=false;
	[HideInInspector]
	public enum state{Ready, NotReady, Fade};
	public FAmbientSound.state my_state;
	/// <summary>
	/// Time.time at the last Ready or reset; every timer in Check counts from here.
	/// </summary>
	public float actualTime;

	public FResourceLibrary FResourceLibrary;

	public bool needsPermanentLoad = false;
	public float pitch = 1f;

	/// <summary>
	/// Stops and detaches the bound source and unloads the clip by name, even with
	/// needsPermanentLoad set. Clearing setupped and started makes the next Check redraw values and
	/// lets a looping sound report Ready again.
	/// </summary>
	public void ClipReset()
	{
		setupped = false;
		started = false;
		actualTime = Time.time;
		if (audio_source.source != null){
			audio_source.source.Stop();
			audio_source.source.clip = null;
		}
		audio_source.source = null;

		
		if (clip != null){
			clip = null;
			FResourceLibrary.Unload(name);
		}
	}

	public void MessageSetup()
	{
		if (message != null)
		{
			message.Setup();
		}
	}

	public void Load()
	{
		if (clip == null)
		{
			if (string.IsNullOrEmpty(name))
			{
				return;
			}
			
			if (FResourceLibrary != null)
			{
				clip = FResourceLibrary.Load(name) as AudioClip;
			}
		}
	}

	public void LoadAsync()
	{
		// The loading flag stops repeated polls from issuing a second request while one is
		// pending; ClipLoaded clears it.
		if (loading)
			return;

		if (clip == null)
		{
			if (string.IsNullOrEmpty(name))
			{
				return;
			}
			
			if (FResourceLibrary != null)
			{
				loading = true;
				FResourceLibrary.LoadAsync(name, ClipLoaded);
			}
		}
	}
	
	public void ClipLoaded(UnityEngine.Object cl)
	{
		if (clip == null)
		{
			clip = cl as AudioClip;
		}
		else
		{
			Debug.Log ("ClipLoaded ... ERROR ... clip now is not null, but should be beacouse it was so when I asked for it.. ");
		}
		loading =false;
	}

	/// <summary>
	/// The source is always detached, but with needsPermanentLoad the clip itself stays loaded.
	/// </summary>
	public void UnloadClip()
	{
		if (clip!=null)
		{
			if (audio_source.source!=null)
			{
				audio_source.source.clip = null;
			}

			if (needsPermanentLoad)
			{
				return;
			}
			
			FResourceLibrary.Unload(name);
			clip = null;

		}
	}



	public void Setup()
	{	
		if (randomizeTime)
		{
			RandomizeTime();
		}
		if (randomizeVolume)
		{
			RandomizeVolume();
		}
		if (randomizePan)
		{
			RandomizePan();
		}
		if (fixed_duration)
		{
			RandomizeDuration();
		}
		if (randomizePitch)
		{
			RandomizePitch();
		}
		setupped = true;
	}
	
	void RandomizeTime()
	{
		float waittime = UnityEngine.Random.Range(minTime, maxTime);
		mytime = waittime;
	}
	
	void RandomizeVolume()
	{
		float z = UnityEngine.Random.Range(minVolume, maxVolume);
		volume = z;
	}
	
	void RandomizePan()
	{
		float z = UnityEngine.Random.Range(-1f, 1f);
		pan = z;
	}
	void RandomizeDuration()
	{
		float l = UnityEngine.Random.Range(min_duration, max_duration);
		duration_time = l;
	}
	void RandomizePitch()
	{
		float p = UnityEngine.Random.Range(minPitch, maxPitch);
		pitch = p;
	}
	
	/// <summary>
	/// Example for a one-shot sound with mytime 3: after a Ready at t=10, actualTime is 10, so the
	/// next Ready comes after t=13, once the clip is loaded; until then the result is NotReady. A
	/// looping sound reports Ready only once until ClipReset.
	/// </summary>
	public FAmbientSound.state Check()
	{
		if (setupped == false)
		{
			Setup();
		}


		if (needsPermanentLoad)
		{
			if (clip == null)
			{
				LoadAsync();

			}
		}

		if (loop&&started==false)
		{
			if (clip==null){LoadAsync ();}
			if (clip!=null)
			{
				started = true;
				my_state = FAmbientSound.state.Ready;
				return my_state;
			}

		}
		
		// For a fixed-duration sound still bound to a source: past duration_time it reports Fade
		// while the source plays and NotReady once it stops, which lets the controller release the
		// source. With duration 5 and wait 3 from t=0, Fade begins after t=5 and the next Ready
		// comes after t=8, but only once the source is released.
		if (fixed_duration&&Time.time-actualTime>duration_time && audio_source.source != null)
		{
			if (audio_source.source.isPlaying)
			{
				my_state = FAmbientSound.state.Fade;
				return my_state;
			}
			my_state =  FAmbientSound.state.NotReady;
			return my_state;
		}
		
		if ( fixed_duration && Time.time-actualTime>duration_time+mytime )
		{
			if (clip==null){LoadAsync ();}
			if (clip!=null)
			{
				actualTime = Time.time;
				played = true;
				setupped = false;
				my_state = FAmbientSound.state.Ready;
				return my_state;
			}

		}
		
		if (!loop && !fixed_duration && Time.time > mytime + actualTime)
		{
			if (clip==null){LoadAsync ();}

			if (clip!=null)
			{
				actualTime = Time.time;
				played = true;
				setupped = false;
				my_state = FAmbientSound.state.Ready;
				return my_state;
			}

		}
	
		my_state = FAmbientSound.state.NotReady;
		return my_state;
	}	
	
}
