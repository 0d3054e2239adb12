/*
 * Plays music from a playlist on one AudioSource, loading each clip asynchronously from Resources
 * under a "Music" folder. Setup picks the starting index; PlayMusic or PlayTrack then start a
 * locked coroutine that unloads the old clip, loads the new one and plays it. A ChangeTrack
 * Invoke, timed to the track's remaining length, moves to the next index and plays again after the
 * playlist wait time. FPlaylist holds the shared play state, each FMusicTrack holds its own resume
 * position, and Update measures how much of the wait between songs has passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FMusicTrack {
    public string resource_name;
    public bool loop;
    /// <summary>
    /// When true, the next PlayCO resumes from elapsed_time instead of the start. StopMusic sets it
    /// and ChangeTrack clears it.
    /// </summary>
    public bool adv_time;
    public bool always_restart;
    /// <summary>
    /// Playback position in seconds, saved by StopMusic and applied to audio_source.time when the
    /// track plays again.
    /// </summary>
    public float elapsed_time;
    public float fade_out_speed;
    public float fade_in_speed;
    public bool once_played_playlist_ends;
}

[Serializable]
public class FPlaylist {
    public string playlist_name;
    public bool plays_once;
    public bool randomize_order;
    public bool ignore_daytime = true;
    public bool ignore_last_played_track;
    public float wait_time;
    public float wait_time_elapsed;
    public FMusicTrack[] playlist_songs;
    public int last_played_track;
    public bool started;
    public bool finished;
    public DaytimeSpan daytime;
    /// <summary>
    /// Indices already played in this pass. CustomRandomer2 uses it to avoid repeats, and PlayCO
    /// treats a count above 1 as meaning a wait is due before the song.
    /// </summary>
    public List<int> songs_played;
    public int custom_rnd;

    /// <summary>
    /// Returns a random index not yet in songs_played, or -1 once a plays_once playlist has used
    /// every track. When every track has played and the playlist repeats, the list is cleared so a
    /// new pass begins. With ignore_last_played_track the list is cleared on every call, so any
    /// index may come back.
    /// </summary>
    public int CustomRandomer2() {
        if (songs_played.Count >= playlist_songs.Length && !ignore_last_played_track) {
            if (plays_once) {
                finished = true;
                started = false;
            }
            if (!finished) {
                songs_played.Clear();
            }
            else {
                return -1;
            }
        }

        if (ignore_last_played_track) {
            songs_played.Clear();
        }
        custom_rnd = UnityEngine.Random.Range(0, playlist_songs.Length);
        // Redraws until the index is unused. Because the list is cleared when full, at least one
        // index is free here.
        while (songs_played.Contains(custom_rnd)) {
            custom_rnd = UnityEngine.Random.Range(0, playlist_songs.Length);
        }
        return custom_rnd;
    }
}

public class FMusicController : MonoBehaviour {

    /// <summary>
    /// Prefix for Resources paths. A track named "a" loads from "Music/a".
    /// </summary>
    private string resources_root_folder = "Music";
    public float general_music_volume;
    public AudioSource audio_source;
    public FPlaylist playlist;

    /// <summary>
    /// Set in Awake to the most recent controller, so other code can reach it without a reference.
    /// </summary>
    public static FMusicController instance;
    public float myDeltaTime;
    public bool waiting;

    private float internalDelay;

    private string actual_track_name;
    private AudioClip actual_track;

    /// <summary>
    /// Declared but not used by the methods here.
    /// </summary>
    private int i, j;
    /// <summary>
    /// True while LoadTrackAsync is waiting on a ResourceRequest. OnDestroy checks it and a second
    /// load waits on it.
    /// </summary>
    private bool loadingTrack;

    void OnDisable() {

    }

    public int track_number;
    public float next_song_time;
    /// <summary>
    /// Stops a second PlayCO or PlayTrackCO from starting while one runs. Each coroutine clears it
    /// on its paths out.
    /// </summary>
    bool play_lock;
    float act_vol;
    /// <summary>
    /// Per-controller wait timer flag for TimeCheck, distinct from playlist.started.
    /// </summary>
    bool started;
    float start_time;
    /// <summary>
    /// Seconds of the inter-song wait measured by Update. PlayCO adds it into
    /// playlist.wait_time_elapsed.
    /// </summary>
    float elapsed_time;

    void Start() {
        // Registers the component's audio property with the music layer and copies that layer's
        // volume as the starting general volume.
        FMainAudioController.RegisterAudioSource(FAudioLayer.Music, audio);
        general_music_volume = FMainAudioController.GetLayerPrototype(FAudioLayer.Music).GetVolume();
    }

    void Awake() {
        if (!audio_source)
            audio_source = gameObject.audio;

        instance = this;
    }
    
    System.Collections.IEnumerator LoadTrackAsync(FMusicTrack trk) {

        // When another load is in flight, waits for its clip to appear, then unloads it before
        // starting this load, so only one clip stays loaded.
        if (loadingTrack) {
            while (actual_track == null)
                yield return null;
            UnLoadTrack();
        }

        loadingTrack = true;
        ResourceRequest trackRequest = Resources.LoadAsync(resources_root_folder + "/" + trk.resource_name);
        yield return trackRequest;
        // A missing resource or a non-audio asset leaves actual_track null, which PlayCO and
        // PlayTrackCO check before playing.
        actual_track = trackRequest.asset as AudioClip;
        if (actual_track) {
            actual_track_name = trackRequest.asset.name;
        }
        else {
            actual_track_name = string.Empty;
        }
        loadingTrack = false;
    }

    public void Setup(FPlaylist list) {
        playlist = list;
        internalDelay = 0;
        // Chooses the start index in this order: resume last_played_track for a started playlist,
        // index 0 for ordered playback, otherwise a random index that may be -1.
        if (playlist.started && !playlist.ignore_last_played_track) {
            track_number = list.last_played_track;
        }
        else if (!playlist.randomize_order && !playlist.ignore_last_played_track) {
            track_number = 0;
        }
        else {
            track_number = playlist.CustomRandomer2();
        }
    }

    public void PlayMusic() {

        // StopMusic saves the current position and marks it for resuming before the new play
        // begins.
        if (audio_source.isPlaying)
            StopMusic();


        // The first song of a pass starts at once; later songs wait for playlist.wait_time.
        if (playlist.songs_played.Count > 1) {
            PlayMusic(playlist.wait_time);
        }
        else {
            PlayMusic(0.0f);
        }


    }

    public void PlayMusic(float delay) {
        if (play_lock) {
            return;
        }
        play_lock = true;
        StartCoroutine(PlayCO(delay));
    }

    private System.Collections.IEnumerator PlayCO( float delay ) {
        // Drops any pending track change so the old schedule cannot fire during the new track.
        CancelInvoke("ChangeTrack");
        if (audio_source.clip != null) {
            yield return StartCoroutine(UnLoadTrack_Co());
        }
        audio_source.volume = FMainAudioController.GetLayerPrototype(FAudioLayer.Music).GetVolume();
        // Volumes at or below 0.08 are treated as silence, the same threshold ChangeVolume uses.
        if (audio_source.volume <= 0.08f) {
            audio_source.volume = 0.0f;
        }
        if (playlist.playlist_songs.Length > 0 && track_number < playlist.playlist_songs.Length && track_number != -1) {
            yield return StartCoroutine(LoadTrackAsync(playlist.playlist_songs[track_number]));
        }
        else {
            // Every early exit releases play_lock so later PlayMusic calls can run.
            play_lock = false;
            yield break;
        }
        if (actual_track == null) {
            play_lock = false;
            yield break;
        }
        if (track_number == -1) {
            yield break;
        }
        playlist.last_played_track = track_number;
        if (!playlist.songs_played.Contains(track_number))
            playlist.songs_played.Add(track_number);

        if (playlist.finished) {
            play_lock = false;
            yield break;
        }
        // The wait already measured is subtracted from the delay. With delay 10 and 4 seconds
        // already waited, internalDelay is 6, and a 120 s track gives next_song_time 126.
        if (playlist.songs_played.Count > 1) {
            playlist.wait_time_elapsed += elapsed_time;
            internalDelay = delay - playlist.wait_time_elapsed;
            next_song_time = internalDelay + actual_track.length;
        }
        else {
            next_song_time = actual_track.length;
            playlist.wait_time_elapsed = 0.0f;
            internalDelay = 0.0f;
        }


        audio_source.loop = playlist.playlist_songs[track_number].loop;
        audio_source.clip = actual_track;

        // Resumes from the saved position when the track is marked adv_time and either the wait is
        // over or it is the first song of the pass. With length 120 and elapsed_time 45,
        // ChangeTrack fires after 75 s. Otherwise the position is reset to the start.
        if ((playlist.playlist_songs[track_number].adv_time && playlist.wait_time_elapsed >= playlist.wait_time) || (playlist.playlist_songs[track_number].adv_time && playlist.songs_played.Count <= 1)) {
            next_song_time = actual_track.length - playlist.playlist_songs[track_number].elapsed_time;
        }
        else {
            playlist.playlist_songs[track_number].elapsed_time = 0.0f;
        }

        audio_source.time = playlist.playlist_songs[track_number].elapsed_time;

        audio_source.PlayDelayed(internalDelay);

        playlist.started = true;
        if (playlist.playlist_songs[track_number].fade_in_speed > 0) {
            StartCoroutine(FadeIn());
        }
        // Schedules the advance for when the track should end, including any delay before it
        // starts.
        Invoke("ChangeTrack", next_song_time);
        play_lock = false;
    }

    public void StopMusic() {
        // Saves where playback stopped so a later PlayCO can resume the track from there.
        if (playlist != null && track_number >= 0 && track_number < playlist.playlist_songs.Length)
            playlist.playlist_songs[track_number].elapsed_time = audio_source.time;
        audio_source.Stop();
        // Tracks with always_restart never get adv_time here, so they start from 0 the next time.
        if (track_number >= 0 && track_number < playlist.playlist_songs.Length && !playlist.playlist_songs[track_number].always_restart) {
            playlist.playlist_songs[track_number].adv_time = true;
        }
    }

    public void ChangeTrack() {
        CancelInvoke("ChangeTrack");
        // An invalid index ends the playlist, and -1 is kept so later play calls do nothing.
        if (track_number >= playlist.playlist_songs.Length || track_number == -1) {
            playlist.finished = true;
            track_number = -1;
            return;
        }
        if (playlist.playlist_songs[track_number].once_played_playlist_ends) {
            playlist.finished = true;
            playlist.started = false;
            play_lock = false;
            return;
        }
        // A looping track returns without scheduling anything, so the AudioSource keeps repeating
        // it.
        if (playlist.playlist_songs[track_number].loop) {
            return;
        }
        // Clears the resume state so the next track starts fresh and the full wait applies.
        playlist.playlist_songs[track_number].adv_time = false;
        playlist.wait_time_elapsed = 0.0f;
        elapsed_time = 0;
        if (!playlist.randomize_order) {
            // Ordered playback wraps around. With 3 tracks, index 2 becomes 0, which the
            // plays_once check below treats as the end.
            track_number = (track_number + 1) % playlist.playlist_songs.Length;
        }
        else if (playlist.CustomRandomer2() > -1) {
            track_number = playlist.CustomRandomer2();
        }
        else {
            playlist.finished = true;
            return;
        }

        playlist.last_played_track = track_number;
        if (!playlist.randomize_order && track_number == 0 && playlist.plays_once) {
            playlist.finished = true;
            playlist.started = false;
            play_lock = false;
        }
        if (playlist.finished) {
            return;
        }
        else {
            if (!playlist.finished)
                PlayMusic(playlist.wait_time);
        }
    }

    public void ChangeVolume(float newvolume) {
        // Same 0.08 silence threshold as PlayCO. It sets the live source volume and the stored
        // general volume together.
        if (newvolume <= 0.08f) {
            newvolume = 0.0f;
        }
        audio_source.volume = newvolume;
        general_music_volume = newvolume;
    }

    public IEnumerator FadeOut() {
        if (actual_track == null) {
            yield break;
        }
        // Saves the starting volume so it can be restored after the fade; StopMusic then runs in
        // the same frame.
        act_vol = audio_source.volume;
        if (track_number != -1) {
            if (playlist.playlist_songs[track_number].fade_out_speed > 0 && audio_source.isPlaying) {
                // The fade stops at 0.05 or while timeScale is 0. It uses FMonoTools.realDeltaTime
                // as the time step.
                while (audio_source.volume > 0.05f && Time.timeScale > 0) {
                    audio_source.volume = Mathf.MoveTowards(audio_source.volume, 0, playlist.playlist_songs[track_number].fade_out_speed * FMonoTools.realDeltaTime);

                    yield return null;
                }
            }
        }
        audio_source.volume = act_vol;
        StopMusic();
    }

    /// <summary>
    /// The volume moves toward the target at fade_in_speed per second, stopping early while
    /// timeScale is 0; the final assignment snaps the volume to the target.
    /// </summary>
    public IEnumerator FadeIn() {
        if (actual_track == null) {
            yield break;
        }
        if (track_number != -1) {
            if (playlist.playlist_songs[track_number].fade_in_speed > 0) {
                // The target is the layer volume PlayCO set just before starting playback.
                float target_vol = audio_source.volume;
                audio_source.volume = 0f;
                while (audio_source.volume < target_vol && Time.timeScale > 0) {
                    audio_source.volume = Mathf.MoveTowards(audio_source.volume, target_vol, playlist.playlist_songs[track_number].fade_in_speed * FMonoTools.realDeltaTime);
                    yield return null;
                }
                audio_source.volume = target_vol;
            }
        }
    }

    public IEnumerator UnLoadTrack_Co() {

        if (audio_source.clip != null) {
            audio_source.Stop();
            // Waits frames until the source reports it has stopped, then detaches the clip so the
            // asset can be unloaded.
            while (audio_source.isPlaying)
                yield return null;

            audio_source.clip = null;
        }

        if (actual_track != null) {
            // Frees the loaded clip's memory. The field is cleared so no code touches the unloaded
            // asset.
            Resources.UnloadAsset(actual_track);
            actual_track = null;
        }

        actual_track_name = null;

        if (audio_source.clip != null) {
            Debug.LogError("[ERROR] FMusicController  UnLoadTrack_Co fail?????  audio_source.clip != null");
        }

        yield break;
    }

    /// <summary>
    /// Does the same as UnLoadTrack_Co, but clears the clip right after Stop without waiting a
    /// frame.
    /// </summary>
    public void UnLoadTrack() {
        if (audio_source.clip != null) {
            audio_source.Stop();
            audio_source.clip = null;
        }

        if (actual_track != null) {
            Resources.UnloadAsset(actual_track);
            actual_track = null;
        }

        actual_track_name = null;

        if (audio_source.clip != null) {
            Debug.LogError("[ERROR] FMusicController  UnloadTrack fail?????  audio_source.clip != null");
        }
    }

    public void PlayTrack(int track_number) {
        if (play_lock) {
            return;
        }
        play_lock = true;
        StartCoroutine(PlayTrackCO(track_number));
    }
    /// <summary>
    /// Plays one given index right away, with no wait and no resume position, and without adding it
    /// to songs_played.
    /// </summary>
    private IEnumerator PlayTrackCO(int track_number) {
        if (audio_source.isPlaying)
            audio_source.Stop();
        if (audio_source.clip != null) {
            yield return StartCoroutine(UnLoadTrack_Co());
        }
        CancelInvoke("ChangeTrack");
        audio_source.volume = FMainAudioController.GetLayerPrototype(FAudioLayer.Music).GetVolume();
        if (audio_source.volume <= 0.08f) {
            audio_source.volume = 0.0f;
        }

        if(playlist.playlist_songs == null || track_number < 0 || track_number >= playlist.playlist_songs.Length){
            Debug.LogError("MusicCOntroller !!! PlayTrackCO  track_number = " + track_number);
            play_lock = false;
            yield break;
        }

        if (Debug.isDebugBuild)
            Debug.Log("FMusicController Starting Loading on track " + playlist.playlist_songs[track_number].resource_name, this);
        yield return StartCoroutine(LoadTrackAsync(playlist.playlist_songs[track_number]));

        if (Debug.isDebugBuild)
            Debug.Log("FMusicController Load Completed track " + playlist.playlist_songs[track_number].resource_name, this);

        if (actual_track != null) {
            playlist.last_played_track = track_number;
            audio_source.loop = playlist.playlist_songs[track_number].loop;
            audio_source.clip = actual_track;
            // Marking the playlist finished stops Update's wait tracking, so no automatic advance
            // follows this track.
            playlist.finished = true;
            audio_source.Play();
        }
        else {
            audio_source.clip = null;
        }
        play_lock = false;
    }

    public void OnDestroy() {
        if (loadingTrack)
            Debug.LogError("FMusicController: was loding a track!");
        // Clears the shared play history on the playlist object, which may outlive this component.
        playlist.songs_played = null;
		StopMusic();
		UnLoadTrack();
        FMainAudioController.DeRegisterAudioSource(FAudioLayer.Music, audio);
        // Clears the audio controller's static reference only if it still points to this instance.
        if (FMainAudioController.musicController == this)
            FMainAudioController.musicController = null;
    }

    // Update is called once per frame
    void Update() {

        // Counts the gap between songs only while a track is loaded, a wait is configured and the
        // playlist is running. next_song_time being longer than the clip means PlayCO added a
        // start delay.
        if (actual_track != null && playlist.wait_time > 0 && !playlist.finished) {
            if (next_song_time > actual_track.length) {
                waiting = true;
                // Accumulates elapsed_time until it and the earlier waiting add up to wait_time.
                // After that the timer is reset for the next gap.
                if (elapsed_time + playlist.wait_time_elapsed < playlist.wait_time) {
                    elapsed_time = TimeCheck();
                }
                else {
                    waiting = false;
                    started = false;
                }
            }
            else {
                waiting = false;
                started = false;
            }
        }
        else {
            waiting = false;
            started = false;
        }

    }

    /// <summary>
    /// The first call after started is reset records Time.time. Each call returns the scaled
    /// seconds since then.
    /// </summary>
    float TimeCheck() {
        if (!started) {
            started = true;
            start_time = Time.time;
            elapsed_time = 0.0f;
        }

        return Time.time - start_time;
    }
}
