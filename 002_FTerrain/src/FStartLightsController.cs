/*
 * Drives a set of start lights through a timed countdown and then signals the start.
 * StartProcedure stops any earlier run, keeps the optional callback in actualDel and starts one of
 * two coroutines, chosen by lightsMode. Each coroutine swaps light materials through
 * SetAllLightsTo or SetLightTo and plays sounds through the two emitters. It then waits a random
 * 0.5 to 2 seconds and calls actualDel. The startLock and AttPlayed flags are shared by both
 * coroutines and are cleared by ResetLights.
 */
using UnityEngine;
using System.Collections;

public class FStartLightsController : MonoBehaviour
{
    /// <summary>
    /// Each value maps to one glass material and one light-effect material in SetAllLightsTo and
    /// SetLightTo.
    /// </summary>
    public enum StartLightsStatus
    {
        Off,
        Red,
        Green,
        Yellow
    }

    /// <summary>
    /// Chooses the coroutine StartProcedure runs: multiColor shows red, yellow and then green on
    /// all lights at once, while RedOnly turns lights red in groups and signals the start by
    /// switching them off.
    /// </summary>
    public enum StartLightsMode
    {
        multiColor,
        RedOnly
    }

    public StartLightsMode lightsMode;
    public Material glassMaterial;
    public Material haloEffectMaterial;
    public string glassColorProperty;

    public Material glass_GreenMaterial;
    public Material glass_YellowMaterial;
    public Material glass_RedMaterial;
    public Material glass_OffMaterial;

    public Material lightEffect_GreenMaterial;
    public Material lightEffect_YellowMaterial;
    public Material lightEffect_RedMaterial;
    public Material lightEffect_OffMaterial;

    public FStartLightSingle[] singleStartLights;


    /// <summary>
    /// Number of lights the RedOnly run turns on per step. It needs to be at least 1, since with 0
    /// the loop index never advances.
    /// </summary>
    public int turnOnStep = 1;
    /// <summary>
    /// Delay in seconds before each RedOnly step, including the first.
    /// </summary>
    public float singleLightTime = 0.75f;

    public FSound attentionSound;
    public FSound lightSound;
    public FSound startSound;

    /// <summary>
    /// Set once the attention sound has played in the current run; decides whether a step plays the
    /// attention sound or the light sound.
    /// </summary>
    bool AttPlayed = false;

    public FGeneralSoundEmitter sndEmitter;
    public FGeneralSoundEmitter sndEmitter2;

    /// <summary>
    /// Callback for the current run, set by StartProcedure and called right after the start signal.
    /// </summary>
    System.Action actualDel = null;

    bool startLock = false;

    /// <summary>
    /// Scratch value holding turnOnStep - 1 inside the RedOnly loop.
    /// </summary>
    int stD;

    void Awake()
    {
        // Registers this as the global instance; a later Awake on another controller replaces it.
        GameController.startLightsController = this;
    }

    void OnDestroy()
    {
        // Clears the global only if it still points here, so destroying an older controller leaves
        // a newer registration in place.
        if (GameController.startLightsController == this)
            GameController.startLightsController = null;
    }

    public void SetAllLightsTo(StartLightsStatus st)
    {
        // Returns at once when no lights are assigned.
        if (singleStartLights == null || singleStartLights.Length == 0)
        {
            return;
        }

        for (int i = 0; i < singleStartLights.Length; i++)
        {
            switch (st)
            {
                case StartLightsStatus.Green:
                    singleStartLights[i].SetGlassMaterial(glass_GreenMaterial);
                    singleStartLights[i].SetLightEffectMaterial(lightEffect_GreenMaterial);
                    break;
                case StartLightsStatus.Yellow:
                    singleStartLights[i].SetGlassMaterial(glass_YellowMaterial);
                    singleStartLights[i].SetLightEffectMaterial(lightEffect_YellowMaterial);
                    break;
                case StartLightsStatus.Red:
                    singleStartLights[i].SetGlassMaterial(glass_RedMaterial);
                    singleStartLights[i].SetLightEffectMaterial(lightEffect_RedMaterial);
                    break;
                case StartLightsStatus.Off:
                    singleStartLights[i].SetGlassMaterial(glass_OffMaterial);
                    singleStartLights[i].SetLightEffectMaterial(lightEffect_OffMaterial);
                    break;
            }
        }
    }

    public void SetLightTo(int id, StartLightsStatus st)
    {
        // Ids outside the array and empty slots are ignored.
        if (id >= 0 && id < singleStartLights.Length)
        {
            if (singleStartLights[id] != null)
            {
                switch (st)
                {
                    case StartLightsStatus.Green:
                        singleStartLights[id].SetGlassMaterial(glass_GreenMaterial);
                        singleStartLights[id].SetLightEffectMaterial(lightEffect_GreenMaterial);
                        break;
                    case StartLightsStatus.Yellow:
                        singleStartLights[id].SetGlassMaterial(glass_YellowMaterial);
                        singleStartLights[id].SetLightEffectMaterial(lightEffect_YellowMaterial);
                        break;
                    case StartLightsStatus.Red:
                        singleStartLights[id].SetGlassMaterial(glass_RedMaterial);
                        singleStartLights[id].SetLightEffectMaterial(lightEffect_RedMaterial);
                        break;
                    case StartLightsStatus.Off:
                        singleStartLights[id].SetGlassMaterial(glass_OffMaterial);
                        singleStartLights[id].SetLightEffectMaterial(lightEffect_OffMaterial);
                        break;
                }
            }
        }
    }

    public void ResetLights()
    {
        // Stopping coroutines alone would leave startLock set and block the next run, so the lock
        // is cleared as well.
        StopAllCoroutines();
        startLock = false;

        SetAllLightsTo(FStartLightsController.StartLightsStatus.Off);

        // Re-arms the attention sound so each run plays it once.
        AttPlayed = false;
    }

    public void StartProcedure(float time, System.Action startDelegate = null)
    {
        // Any run in progress is stopped first, so calling this again restarts the countdown
        // instead of being dropped by startLock.
        ResetLights();

        // Cleared first so that a call without a delegate does not reuse the previous run's
        // callback.
        actualDel = null;
        if (startDelegate != null)
        {
            actualDel = startDelegate;
            Debug.Log("Start lights Delegate Setted");
        }

        Debug.Log("StartLightsController StartProcedure");

        switch (lightsMode)
        {
            case StartLightsMode.multiColor:
                StartCoroutine(MulticolorStartProcedureCoroutine());
                break;
            case StartLightsMode.RedOnly:
                StartCoroutine(RedOnlyStartProcedureCoroutine());
                break;
        }
    }

    IEnumerator RedOnlyStartProcedureCoroutine()
    {
        // Drops a second run while one is in progress. ResetLights stops coroutines and clears
        // startLock, so a restart begins a fresh run.
        if (startLock == true)
            yield break;

        startLock = true;

        SetAllLightsTo(StartLightsStatus.Off);

        // Example with 5 lights and turnOnStep 2: steps start at i = 0, 2 and 4 and light 0–1,
        // then 2–3, then 4 alone. Each step waits singleLightTime first, so all lights are on
        // after 3 × 0.75 = 2.25 s by default.
        for (int i = 0; i < singleStartLights.Length; i += turnOnStep)
        {
            yield return StartCoroutine(FTools.FWaitForSeconds(singleLightTime));

            stD = turnOnStep - 1;
            // Lights indices i through i + turnOnStep - 1; the bound check drops indices past the
            // last light in the final group.
            for (int j = i; j <= stD + i; j++)
            {
                if (j < singleStartLights.Length)
                    SetLightTo(j, StartLightsStatus.Red);
            }

            // The first step plays the attention sound and later steps play the light sound.
            if (AttPlayed == false)
                PlayAttentionSound();
            else
                PlayLightSound();
        }

        // Reseeding from MainController.actualRandomSeed makes the hold before lights-out depend
        // only on that seed.
        UnityEngine.Random.seed = MainController.actualRandomSeed;
        float wTime = UnityEngine.Random.Range(0.5f, 2.0f);

        // The lights stay red for this random hold; switching them all off is the start signal in
        // this mode.
        yield return StartCoroutine(FTools.FWaitForSeconds(wTime));

        SetAllLightsTo(StartLightsStatus.Off);
        PlayStartSound();

        // The callback runs after lights-out and the start sound.
        if (actualDel != null)
            actualDel();

        startLock = false;
    }

    IEnumerator MulticolorStartProcedureCoroutine()
    {
        if (startLock == true)
            yield break;

        startLock = true;

        if (AttPlayed == false)
            PlayAttentionSound();
        else
            PlayLightSound();

        // All lights go red together with the opening sound, then turn yellow after a fixed
        // second.
        SetAllLightsTo(StartLightsStatus.Red);

        yield return StartCoroutine(FTools.FWaitForSeconds(1f));

        PlayLightSound();

        SetAllLightsTo(StartLightsStatus.Yellow);

        // The yellow phase lasts a random 0.5 to 2 seconds, drawn without the reseeding the
        // RedOnly run does.
        float wTime = UnityEngine.Random.Range(0.5f, 2.0f);

        yield return StartCoroutine(FTools.FWaitForSeconds(wTime));

        PlayStartSound();

        // Green is the start signal here, and the callback follows it.
        SetAllLightsTo(StartLightsStatus.Green);

        if (actualDel != null)
            actualDel();

        startLock = false;
    }


    public void PlayLightSound()
    {
        // Light and start sounds use sndEmitter; the attention sound goes through sndEmitter2
        // instead.
        if (sndEmitter == null)
            return;

        if (lightSound != null)
            sndEmitter.Play(lightSound);
    }

    public void PlayStartSound()
    {
        if (sndEmitter == null)
            return;

        if (startSound != null)
            sndEmitter.Play(startSound);
    }

    public void PlayAttentionSound()
    {
        if (sndEmitter2 == null)
            return;

        // AttPlayed becomes true only when the sound is actually sent to the emitter.
        if (AttPlayed == false && attentionSound != null)
        {
            sndEmitter2.Play(attentionSound);
            AttPlayed = true;
        }
    }
}
