/*
 * Chooses which named playlist the shared music controller loads and plays, and switches between
 * playlists as the time of day changes. Start launches InitialSetup, which waits for the scene
 * controller and, in game scenes, for startup status 3. It then subscribes to the pause and
 * daytime events and fetches the music controller instance, which nearly every other method reads.
 * Setup, ForceSetup, StartPlaylist and PlaySingleTrack each find playlists by name in the playlist
 * array, hand them to the controller and record actualPlaylist. Update turns inspector debug flags
 * into one-shot actions.
 */
using UnityEngine;
using System.Collections;

public class FPlaylistManager : MonoBehaviour {

	public FMusicController musicController;
	public bool needs_pause_event = true;

	public FPlaylist[] playlist;
	public bool stopOnPause;
	public bool DebugPlay;
	public bool DebugStop;

	public bool deletePrefs;

	public string actualPlaylist;

	public bool gamePaused;
	public bool was_playing;

	public FPlaylistManager() {
	}

	/// <summary>
	/// Guards both directions, so repeated calls never subscribe or unsubscribe a handler twice.
	/// </summary>
	private bool eventsRegistered;
	private void RegisterEvents() {
		if(this.eventsRegistered) {
			return;
		}
		
		if(this.needs_pause_event && GameController.sceneGUIController != null) {
			GameController.sceneGUIController.onPauseGUI += this.GamePaused;
		}

		FDaytime.onDaytimeUpdate += this.DayTimeChanged;
		
		this.eventsRegistered = true;
	}
	
	private void DeRegisterEvents() {
		if(!this.eventsRegistered) {
			return;
		}
		
		// Same condition as in RegisterEvents, so this removal matches the earlier subscription.
		if(this.needs_pause_event && GameController.sceneGUIController != null) {
			GameController.sceneGUIController.onPauseGUI -= this.GamePaused;
		}

		FDaytime.onDaytimeUpdate -= this.DayTimeChanged;

		this.eventsRegistered = false;
	}

	private void OnDestroy() {
		this.DeRegisterEvents();
	}

    /// <summary>
    /// Empty pause hook, virtual so a subclass can react to the pause GUI event.
    /// </summary>
    public virtual void GamePaused(bool status) {
    }

	public void Start() {
		StartCoroutine(this.InitialSetup());
	}

	public IEnumerator InitialSetup() {
		// Polls once per frame; outside game scenes only this first wait applies.
		while(MainController.sceneController == null) {
			yield return null;
		}

		if(MainController.actualSceneType == FSceneType.GameScene) {
			while(GameController.startStatus < 3) {
				yield return null;
			}
		}
		this.RegisterEvents();

		this.musicController = FMusicController.instance;

		yield break;
	}

	/// <summary>
	/// Does nothing if the controller already holds this playlist. If several entries share the
	/// name, each unfinished one is loaded in turn, so the last one wins. A finished match ends the
	/// search at once.
	/// </summary>
	private void Setup(string name) {
		if(this.musicController.playlist.playlist_name != name) {
			for(int a = 0; a < this.playlist.Length; a++) {
				if(this.playlist[a].playlist_name == name) {
					if(this.playlist[a].finished) {
						return;
					}
					this.musicController.Setup(this.playlist[a]);
					this.actualPlaylist = name;
				}
			}
		}
	}
	/// <summary>
	/// Unlike Setup, this reloads even when the playlist is already loaded or finished.
	/// </summary>
	public void ForceSetup(string name) {
		for(int a = 0; a < this.playlist.Length; a++) {
			if(this.playlist[a].playlist_name == name) {
				this.musicController.Setup(this.playlist[a]);
				this.actualPlaylist = name;
			}
		}
	}

	public void Stop() {
		if(!this.musicController.audio_source.isPlaying) {
			return;
		}

		this.musicController.StopMusic();
	}

	/// <summary>
	/// Resumes the last chosen playlist; before any playlist is chosen this does nothing.
	/// </summary>
	public void Play() {
		if(this.actualPlaylist != null && this.actualPlaylist.Length > 0) {
			this.Play(this.actualPlaylist);
		}
	}

	public void Play(string name) {
		StartCoroutine( this.StartPlaylist(name) );
	}

	/// <summary>
	/// Contains no waiting yield, so it runs to completion inside StartCoroutine. Current music is
	/// stopped first, so asking for a finished playlist leaves silence.
	/// </summary>
	public IEnumerator StartPlaylist(string name) {
		if(!this.musicController) {
			Debug.LogError("MusicController is not here!!!");
			yield break;
		}

		if(this.musicController.audio.isPlaying) {
			this.Stop();
		}

		if(this.musicController.playlist.playlist_name != name) {
			for(int a = 0; a < this.playlist.Length; a++) {
				if(this.playlist[a].playlist_name == name) {
					if(this.playlist[a].finished) {
						yield break;
					}
					this.musicController.Setup(this.playlist[a]);
					this.actualPlaylist = name;
				}
			}
		}

		this.musicController.PlayMusic();
		this.was_playing = true;

		yield break;
	}

	/// <summary>
	/// Stops music first, then plays track number from whichever playlist ends up loaded; a
	/// finished playlist returns early and leaves silence.
	/// </summary>
	public void PlaySingleTrack(string name, int number) {
		this.musicController.StopMusic();
		if(this.musicController.playlist.playlist_name != name) {
			for(int a = 0; a < this.playlist.Length; a++) {
				if(this.playlist[a].playlist_name == name) {
					if(this.playlist[a].finished) {
						return;
					}
					this.musicController.Setup(this.playlist[a]);
					this.actualPlaylist = name;
				}
			}
		}

		this.musicController.PlayTrack(number);
	}

	public bool DebugChangeTrack = false;
	private void Update() {
		// Each flag is cleared after use, so one inspector tick triggers one action.
		if(this.DebugChangeTrack) {
			this.debugChangeTrack();
			this.DebugChangeTrack = false;
		}
		
		if(this.deletePrefs) {
			PlayerPrefs.DeleteAll();
			this.deletePrefs = false;
		}
	}

	/// <summary>
	/// Stays inactive until some playlist has been chosen. Every playlist whose daytime range holds
	/// the current time, that does not ignore daytime and is not the current one, is started if
	/// music is playing, otherwise only cued.
	/// </summary>
	private void DayTimeChanged() {
		if(string.IsNullOrEmpty(this.actualPlaylist)) {
			return;
		}
		
		for(int a = 0; a < this.playlist.Length; a++) {
			if(this.playlist[a].daytime.TimeInRange(FDaytime.TimeOfDay) && !this.playlist[a].ignore_daytime) {
				if(this.playlist[a].playlist_name != this.actualPlaylist) {
					if(this.musicController.audio.isPlaying) {
						// While paused with stopOnPause set, the playlist is only cued, not started.
						if(!gamePaused || !this.stopOnPause) {
							this.Play(this.playlist[a].playlist_name);
							// Play has already loaded this playlist, so the Setup below is
							// skipped.
							continue;
						}
					}
					this.Setup(this.playlist[a].playlist_name);
				}
			}
		}
	}

	/// <summary>
	/// Cues, without playing, each playlist in range for the current time; with several matches the
	/// last one loaded stays.
	/// </summary>
	private void InitialDayTimeCheck() {
		for(int a = 0; a < this.playlist.Length; a++) {
			if(this.playlist[a].daytime.TimeInRange(FDaytime.TimeOfDay) && !this.playlist[a].ignore_daytime) {
				this.Setup(this.playlist[a].playlist_name);
			}
		}
	}

	/// <summary>
	/// Stops the music before asking the controller to move to another track.
	/// </summary>
	public void debugChangeTrack() {
		this.musicController.StopMusic();
		this.musicController.ChangeTrack();
	}
}
