using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays the GUI sounds by name on the GUI audio layer; each sound has its own source, so a looping
/// one can be stopped by name.
/// </summary>
public class GuiSoundController : MonoBehaviour
{
	public static GuiSoundController instance;

	public FSound[] sounds;
	public FAudioLayer layer = FAudioLayer.GUI;
	public string wantedLibraryName = "General Sound Library";

	Dictionary<string, AudioSource> sources = new Dictionary<string, AudioSource>();

	public void Awake()
	{
		instance = this;
	}

	public void OnDestroy()
	{
		if(instance == this)
			instance = null;

		foreach(AudioSource src in sources.Values)
		{
			if(src != null) FMainAudioController.DeRegisterAudioSource(layer, src);
		}
		sources.Clear();
	}

	public static void PlayClip(string soundName)
	{
		if(instance != null)
			instance.Play(soundName);
	}

	public static void StopClip(string soundName)
	{
		if(instance != null)
			instance.Stop(soundName);
	}

	public FSound GetSound(string soundName)
	{
		if(sounds != null && !string.IsNullOrEmpty(soundName))
		{
			for(int i = 0; i < sounds.Length; i++)
			{
				if(sounds[i] != null && sounds[i].name == soundName)
					return sounds[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Unknown names are only logged; a sound marked for resource loading gets its clip from the
	/// named library the first time.
	/// </summary>
	public void Play(string soundName)
	{
		FSound snd = GetSound(soundName);

		if(snd == null)
		{
			Debug.LogWarning("GuiSoundController: no sound named " + soundName);
			return;
		}

		if(snd.clip == null && snd.needs_FResLoad)
		{
			FResourceLibrary lib = FResourceLibraryMono.GetLibraryByName(wantedLibraryName);
			if(lib != null) snd.clip = lib.Load(snd.name) as AudioClip;
		}

		if(snd.clip == null)
			return;

		AudioSource src = GetSource(snd.name);

		if(snd.single_play_at_once && src.isPlaying)
			return;

		snd.ApplySettingsToAudioSource(src);
		src.loop = snd.loop;

		float vol = snd.volume;
		FAudioLayerPrototype proto = FMainAudioController.GetLayerPrototype(layer);
		if(proto != null) vol *= proto.GetVolume();
		src.volume = vol;

		src.Play();
	}

	public void Stop(string soundName)
	{
		AudioSource src;
		if(sources.TryGetValue(soundName ?? string.Empty, out src) && src != null)
			src.Stop();
	}

	AudioSource GetSource(string soundName)
	{
		AudioSource src;
		if(!sources.TryGetValue(soundName, out src) || src == null)
		{
			src = gameObject.AddComponent<AudioSource>();
			src.playOnAwake = false;
			sources[soundName] = src;

			if(FMainAudioController.ready)
				FMainAudioController.RegisterAudioSource(layer, src);
		}
		return src;
	}
}
