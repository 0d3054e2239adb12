/*
 * Plays servo sounds from an input value sampled each fixed update. A rise larger than offset
 * plays the in clip, a fall larger than offset plays the out clip, and a loop runs while the input
 * keeps rising. After each in or out clip, new input is held back until time_limit seconds pass.
 * Difficulty changes pick the offset, offset2 and time_limit set, EngineUpdate pulls the volume
 * from the audio layer, and pausing mutes only the loop.
 */
using UnityEngine;

public class ServoSoundController : EngineSoundController
{
    public ServoSoundController()
    { }

    public AudioClip servoIn;
    public AudioClip servoOut;
    public AudioClip servoLoop;

    public AudioSource sourceIn;
    public AudioSource sourceOut;
    public AudioSource sourceLoop;
    
    public float offset = 0.1f;
    public float offset2 = 0.01f;
    

    public float EngineVolume;
    public float thrust;

    /// <summary>
    /// Input from the previous and current sampled tick; their difference decides which clip plays
    /// and how loud.
    /// </summary>
    float last_state = 0;
    float act_state = 0;

    public float deadzone1 = 0.1f;
    public float deadzone2 = -0.1f;

    //playing flags
    bool playedIn = false;
    bool playedOut = false;

    bool registered;

    /// <summary>
    /// Time of the current sample and of the last in or out clip; with time_limit they rate-limit
    /// the clips.
    /// </summary>
    float act_time = 0;
    float prev_time = 0;

    public float time_limit = 0;
    public float pro_time_limit = 0;


    public float beg_offset = 0.5f;
    public float beg_offset2 = 0.1f;
    public float beg_time_limit = 0.15f;


    public float med_offset = 0.5f;
    public float med_offset2 = 0.1f;
    public float med_time_limit = 0.15f;

    public float adv_offset = 0.5f;
    public float adv_offset2 = 0.1f;
    public float adv_time_limit = 0.15f;

    public float pro_offset = 0.1f;
    public float pro_offset2 = 0.01f;


    bool arcadeMode;

    bool ready;

    public override void Start()
    {
        base.Start();
        
        sourceIn.clip = servoIn;
        sourceOut.clip = servoOut;
        sourceLoop.clip = servoLoop;

        RegisterEvents();
    }

    /// <summary>
    /// The servo handlers are added only when the base registration succeeds, and removed under the
    /// same condition.
    /// </summary>
    public override bool RegisterEvents()
    {
        if (!base.RegisterEvents())
            return false;

        MainController.onDifficultyModeChange += OnDifficultyModeChange;
        MainController.onArcadeModeSet += OnArcadeModeSet;
        GameController.onGamePause += GamePaused;

        return true;
    }

    public override bool DeRegisterEvents()
    {
        if (!base.DeRegisterEvents())
            return false;

        MainController.onDifficultyModeChange -= OnDifficultyModeChange;
        MainController.onArcadeModeSet -= OnArcadeModeSet;
        GameController.onGamePause -= GamePaused;

        return true;
    }

    public virtual void OnArcadeModeSet(bool mode)
    {
        arcadeMode = mode;
    }
    
    public virtual void OnDifficultyModeChange(FDifficultyMode id)
    {
        switch (id)
        {
            case FDifficultyMode.Beginner:
                offset = beg_offset;
                offset2 = beg_offset2;
                time_limit = beg_time_limit;
                break;
            
            case FDifficultyMode.Medium:
                offset = med_offset;
                offset2 = med_offset2;
                time_limit = med_time_limit;
                break;

            case FDifficultyMode.Advanced:
                offset = adv_offset;
                offset2 = adv_offset2;
                time_limit = adv_time_limit;
                break;

            case FDifficultyMode.Pro:
                offset = pro_offset;
                offset2 = pro_offset2;
                time_limit = pro_time_limit;
                break;

            default:
                // Unknown modes fall back to the field initializer values for offset and offset2,
                // with no delay.
                offset = 0.1f;
                offset2 = 0.01f;
                time_limit = 0;
                break;
        }

    }


    public override void FixedEngineUpdate(float input, float delta)
    {
        base.FixedEngineUpdate(input, delta);

        // While not ready, act_time follows Time.time; once a sample is taken, it stays fixed
        // until a clip restarts the wait. Example: time_limit 0.15 and a clip at 10.0 set
        // prev_time to 10.0, so the input is not resampled until Time.time passes 10.15.
        if (!ready) act_time = Time.time;

        if (act_time > prev_time + time_limit) 
        {
            act_state = input;
            ready = true;
        }
        else ready = false;

        // Example with offset 0.5: a rise from 0.2 to 0.9 exceeds 0.5 and plays servoIn at 0.7
        // times the layer volume; a rise to 0.6 does not and falls through to the loop.
        if (act_state > last_state + offset)
        {
            // Returning early also skips updating last_state, so the same change is compared again
            // once the wait is over.
            if (!ready) return;

            // playedIn keeps the in clip from retriggering; it is cleared when an out clip plays.
            if (!sourceIn.isPlaying && !playedIn)
            {
                sourceIn.volume = Mathf.Clamp01(Mathf.Abs(last_state - act_state)) * (internalVol * EngineVolume);
                sourceIn.Play();
                sourceOut.Stop();
                sourceLoop.Stop();
                playedIn = true;
                playedOut = false;
                prev_time = act_time;
            }
        }
        else
        {
            if (!sourceLoop.isPlaying)
            {
                sourceLoop.volume = internalVol * EngineVolume;
                sourceLoop.Play();
            }
        }

        if (act_state < last_state - offset)
        {
            if (!ready) return;

            if (!sourceOut.isPlaying && !playedOut)
            {
                sourceOut.volume =  Mathf.Clamp01(Mathf.Abs(last_state - act_state)) * (internalVol * EngineVolume);
                sourceOut.Play();
                sourceIn.Stop();
                sourceLoop.Stop();
                playedOut = true;
                playedIn = false;
                prev_time = act_time;
            }
        }
        else
        {
            if (!sourceLoop.isPlaying)
            {
                sourceLoop.volume = internalVol * EngineVolume;
                sourceLoop.Play();
            }
        }

        if (act_state < deadzone1 || act_state > deadzone2)
        {
            playedIn = false;
            playedOut = false;
        }

        // Runs after the loop may have started, so the loop stays on only when the input rose by
        // at least offset2 this tick. Example: with offset2 0.1, a move from 0.40 to 0.45 stops
        // it.
        if (act_state < last_state + offset2)
        {
            sourceLoop.Stop();
        }

        last_state = act_state;

    }

    FAudioLayerPrototype audioLayer;

    public override void EngineUpdate()
    {
        base.EngineUpdate();

        audioLayer = FMainAudioController.GetLayerPrototype(wantedLayer);
        // EngineVolume drops to 0 when the layer prototype is missing, which silences every servo
        // clip because all volumes are scaled by it.
        EngineVolume = 0;

        if (audioLayer != null)
        {
            EngineVolume = audioLayer.GetVolume();
        }
    }


    /// <summary>
    /// Only the loop is muted: id 1 mutes, id 0 unmutes, and other ids leave it as is.
    /// </summary>
    private void GamePaused(int id)
    {
        if (id == 1 && sourceLoop != null)
        {
            sourceLoop.mute = true;
        }
        if (id == 0 && sourceLoop != null)
        {
            sourceLoop.mute = false;
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        DeRegisterEvents();
    }

}
