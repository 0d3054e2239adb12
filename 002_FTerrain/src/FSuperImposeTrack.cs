/*
 * Stacks looping ambient tracks, one AudioSource each, and fades extra layers in or out in index
 * order to raise or lower intensity. actualclip is the highest fully faded-in layer, with -1 for
 * none. PaceUp starts the next layer in step with source 0 and fades it in; PaceDown fades out the
 * top layer. The paceup and pacedown inspector flags drive both from Update. Setup loads clips
 * from Resources and registers with the main audio controller; OnDestroy unloads them and
 * deregisters.
 */
using System.Collections;
using UnityEngine;

public class FSuperImposeTrack : MonoBehaviour {

	public FCustomTrack[] tracks;
	public AudioSource[] sources;

	public int actualclip;
	public bool FadeInStarted;
	public bool FadeOutStarted;

	private bool initialized;
	private bool settedup;

	private string resources_path = "Sounds/Ambiental";

	public bool paceup;
	public bool pacedown;

	public FSuperImposeTrack() {
	}

	private void Setup() {
		// Sources are created only when none are assigned. Sources and tracks share indices, so
		// assigned sources need one per track.
		if(this.sources.Length == 0) {
			this.sources = new AudioSource[this.tracks.Length];
			for(int a = 0; a < this.tracks.Length; a++) {
				AudioSource audioSource = this.gameObject.AddComponent<AudioSource>();
				this.sources[a] = audioSource;
				this.sources[a].loop = true;
				this.sources[a].volume = 0f;
				this.sources[a].playOnAwake = false;
			}
		}

		this.InitializeClips();

		FMainAudioController.RegisterAudioSource(FAudioLayer.Ambiental, this);

		this.settedup = true;
	}

	private void InitializeClips() {
		for(int a = 0; a < this.tracks.Length; a++) {
			// For example, a track named Wind loads from Sounds/Ambiental/Wind.
			this.tracks[a].clip = Resources.Load(this.resources_path + "/" + this.tracks[a].name) as AudioClip;
			this.sources[a].clip = this.tracks[a].clip;
		}
		this.initialized = true;
	}

	private void UnloadClips() {
		for(int a = 0; a < this.tracks.Length; a++) {
			this.sources[a].Stop();
			this.sources[a].clip = null;

			Resources.UnloadAsset(this.tracks[a].clip);
			this.tracks[a].clip = null;
		}
		this.settedup = false;
		this.initialized = false;
	}

	private void InitializeScript() {
		if(!this.settedup) {
			this.Setup();
			// With -1 as the start, the first PaceUp brings in layer 0.
			this.actualclip = -1;
		}
	}
	
	private void Stop() {
		for(int a = 0; a < this.sources.Length; a++) {
			this.sources[a].Stop();
			this.sources[a].volume = 0f;
		}
		
		// Also ends any fade in progress.
		StopAllCoroutines();
	}
	
	private void PaceUp() {
		// For example, with 3 tracks and actualclip 1, layer 2 starts; at actualclip 2 nothing
		// happens.
		if(this.actualclip + 1 <= this.tracks.Length - 1) {
			// Copying source 0's playback time keeps the new layer aligned with the base loop.
			this.sources[this.actualclip +1].time = sources[0].time;
			this.sources[this.actualclip + 1].Play();
			this.StartCoroutine("FadeIn");
		}
	}
	
	private void PaceDown() {
		// True only when actualclip is at least 0, so FadeOut always has a layer to index.
		if(this.actualclip - 1 >= -1) {
			this.StartCoroutine("FadeOut");
		}
	}
	
	private IEnumerator FadeIn() {
		// The flag is set inside the loop, so a fade whose source already sits at its target never
		// sets it.
		if(this.FadeInStarted) {
			yield break;
		}
		
		int clip = this.actualclip + 1;
		this.tracks[clip].destinationVolume = this.tracks[clip].volume * this.GetVolume();
		
		// MoveTowards moves at most FadeTime times deltaTime per frame, so FadeTime is volume per
		// second. For example, 0.5 reaches a target of 0.8 in about 1.6 seconds.
		while(this.sources[clip].volume < this.tracks[clip].destinationVolume) {
			this.sources[clip].volume = Mathf.MoveTowards(this.sources[clip].volume , 
			                                                        this.tracks[clip].destinationVolume , this.tracks[clip].FadeTime * Time.deltaTime);
			this.FadeInStarted = true;
			yield return null;
		}

		// The layer counts as active only once its fade completes.
		this.actualclip = clip;
		this.FadeInStarted = false;
	}
	
	private IEnumerator FadeOut() {
		if(this.FadeOutStarted) {
			yield break;
		}
		
		while(this.sources[this.actualclip].volume > 0f) {
			this.sources[this.actualclip].volume = Mathf.MoveTowards(this.sources[this.actualclip].volume , 0, this.tracks[this.actualclip].FadeTime * Time.deltaTime);
			this.FadeOutStarted = true;
			yield return null;
		}

		this.sources[this.actualclip].Stop();

		if(this.actualclip != -1) {
			// Dropping the bottom layer returns actualclip to -1.
			this.actualclip--;
		}
		this.FadeOutStarted = false;
	}

	public float GetVolume() {
		return FMainAudioController.GetLayerPrototype(FAudioLayer.Ambiental).GetVolume();
	}

	/// <summary>
	/// Snaps every source straight to its track volume scaled by the ambient layer, without fading.
	/// </summary>
	public void UpdateVolumes() {
		for(int a = 0; a < this.sources.Length; a++) {
			this.tracks[a].destinationVolume = this.tracks[a].volume * this.GetVolume();
			this.sources[a].volume = this.tracks[a].destinationVolume;
		}
	}

	
	private void Update() {
		if(this.paceup) {
			this.paceup = false;
			this.PaceUp();
		}
		
		if(this.pacedown) {
			this.pacedown = false;
			this.PaceDown();
		}
	}

	private void OnDestroy() {
		this.UnloadClips();
		
		FMainAudioController.DeRegisterAudioSource(FAudioLayer.Ambiental, this);
	}
}
