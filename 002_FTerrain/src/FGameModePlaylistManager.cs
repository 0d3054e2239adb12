/*
 * Maps game-mode events to actions on the inherited playlist manager: music at start, end-of-game
 * tracks, cinematics, interludes and pause handling. Single tracks come from named playlists by
 * index. For example, success plays track 0 of gameEndPlaylist and failure plays track 1.
 */
using UnityEngine;

public class FGameModePlaylistManager : FPlaylistManager {
	
	public bool playMusicAtStart;
	
	public bool stopMusicAtEnd;
	
	public bool resetPlaylistOnRetry;
	
	public string gameplay_playlist;
	
	public string gameEndPlaylist;
	
	public string cinematicPlaylist;
	
	public string interludePlaylist;
	
	public void GameModeStart () {
        Debug.Log("FGameModePlaylistManager GameModeStart() !!!!!! Time of day required is: " + FDaytime.TimeOfDay);
		if (playMusicAtStart) {
            for (int i = 0; i < playlist.Length; i++)
            {
                // The first entry whose daytime range contains the current time of day wins,
                // provided it does not ignore daytime. Entries with ignore_daytime set never take
                // this path.
                if (playlist[i].daytime.TimeInRange(FDaytime.TimeOfDay) && !playlist[i].ignore_daytime)
                {
                    Play(playlist[i].playlist_name);
                    return;
                }
            }
            // play it again
            if (resetPlaylistOnRetry)
			{
				ForceSetup(gameplay_playlist);
			}
			Play(gameplay_playlist);
		}
        


	}
	
	public void PreGameModeStart() {
		Play(gameplay_playlist);
	}
	
	public void GameModeEnd() {
		if (stopMusicAtEnd) {			
			musicController.StopMusic();
		}
	}
	
	public void GameModeSuccess() {		
		if (stopMusicAtEnd) {
			musicController.StopMusic();
			PlaySingleTrack(gameEndPlaylist, 0);
		}		
	}
	
	public void GameModeFailed() {
		if (stopMusicAtEnd) {
			musicController.StopMusic();
			PlaySingleTrack(gameEndPlaylist, 1);
		}		
	}
	
	public void CinematicStart() {
		PlaySingleTrack(cinematicPlaylist, 0);
	}
	
	public void FadeOut()
	{
		StartCoroutine(musicController.FadeOut());
	}
	
	public void Interlude()
	{
		musicController.StopMusic();
		PlaySingleTrack(interludePlaylist, 0);
	}
	
	public void Boss()
	{
		musicController.StopMusic();
		PlaySingleTrack(interludePlaylist, 1);
	}
	
	public override void GamePaused(bool status)
	{
		gamePaused = status;
		
		// With stopOnPause off, only the pause state is recorded and playback is left as it is.
		if(!stopOnPause)
			return ;
		
		if(status)
		{	
			Stop();
		}else{
			// just re-play from where we left off
			if(playMusicAtStart || was_playing) 
				Play();
		}		
	}
	
}
