/*
 * Central audio state: per-layer volume prototypes on one shared controller, a static registry of
 * sources tied to layers, master volume and saved preferences. It also plays one-shot sounds
 * through pooled audio sources. Emitters register their sources once ready is set in Start, and
 * volume or mute changes then push new volumes to the registered objects. GetLayerPrototype is the
 * lookup used throughout and grows the prototype array when a layer is missing. TempAudioSource
 * borrows a pooled AudioSource, resets it and returns it to the pool at once or after a delay.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FMainAudioController : MonoBehaviour {

    /// <summary>
    /// Static registry shared by all controllers; it is created on first registration and searched
    /// linearly.
    /// </summary>
    public static List<FAudioLayerObject> audioObjects;
    /// <summary>
    /// Set by the first instance to run Awake; later instances leave it unchanged, and it is
    /// cleared only when that instance is destroyed.
    /// </summary>
    public static FMainAudioController sharedController;
    public static FMusicController musicController;
    public static FWindCreator windCreator;

    public FAudioLayerPrototype[] layerPrototypes;

    public bool eventsRegistered;

    public List<FAudioLayerObject> audioObjectsTEMP;

    [HideInInspector]
    public float musicVolume;

    public static float generalVolume;
    /// <summary>
    /// Set in Start after prefs are loaded; FGeneralSoundEmitter skips registration until it is
    /// true.
    /// </summary>
    public static bool ready;
    /// <summary>
    /// When set, ReadWind leaves the wind layer alone, and TogglePlayerSounds turns wind back on
    /// only in this case.
    /// </summary>
    public static bool rcP3;
    public static float generalDoppler;
    public float _dopplerPrototype = 0.05F;

    void RegisterEvents() {
        if (eventsRegistered)
            return;

        GameController.onLocalPlayerSpawned += ReadWind;
        StreamingArea.onMainAreaChanged += ReadWind;
        eventsRegistered = true;
    }

    void DeRegisterEvents() {
        if (!eventsRegistered)
            return;
        GameController.onLocalPlayerSpawned -= ReadWind;
        StreamingArea.onMainAreaChanged -= ReadWind;
        eventsRegistered = false;
    }

    /// <summary>
    /// Sets the wind layer's scriptable volume from the current main streaming area, or 0 when
    /// there is none; it runs on local player spawn and on main-area change.
    /// </summary>
    public static void ReadWind() {
        if (rcP3)
            return;
        if (StreamingArea.mainArea != null)
            GetLayerPrototype(FAudioLayer.Wind).SetScriptableVolume(StreamingArea.mainArea.windVolume);
        else
            GetLayerPrototype(FAudioLayer.Wind).SetScriptableVolume(0);
    }

    /// <summary>
    /// Adds an entry without checking for duplicates, then refreshes that layer's volumes so the
    /// new source starts at the current level.
    /// </summary>
    public static void RegisterAudioSource(FAudioLayer ly, AudioSource src) {
        if (audioObjects == null) {
            audioObjects = new List<FAudioLayerObject>();
        }
        FAudioLayerObject tempobj = new FAudioLayerObject(ly, src);

        audioObjects.Add(tempobj);

        UpdateVolumes(ly);
    }

    /// <summary>
    /// Unlike the other overloads, this one runs no volume refresh.
    /// </summary>
    public static void RegisterAudioSource(FAudioLayer ly, FSuperImposeTrack obj) {
        if (audioObjects == null) {
            audioObjects = new List<FAudioLayerObject>();
        }
        FAudioLayerObject tempobj = new FAudioLayerObject(ly, obj);

        audioObjects.Add(tempobj);
    }

    public static void RegisterAudioSource(FAudioLayer ly, AudioSource src, FGeneralSoundEmitter emt) {

        if (audioObjects == null) {
            audioObjects = new List<FAudioLayerObject>();
        }
        FAudioLayerObject tempobj = new FAudioLayerObject(ly, src, emt);
        audioObjects.Add(tempobj);

        UpdateVolumes(ly);
    }

    public static void DeRegisterAudioSource(FAudioLayer ly, AudioSource src) {
        if (audioObjects == null)
            return;

        // Removes only the first entry that matches both layer and source.
        for (int i = 0; i < audioObjects.Count; i++) {
            if (audioObjects[i] != null && audioObjects[i].layer == ly && audioObjects[i].source == src) {
                audioObjects[i].source = null;
                audioObjects.RemoveAt(i);

                return;
            }
        }

    }

    public static void DeRegisterLayer(FAudioLayer ly) {
        if (audioObjects == null)
            return;

        // Removing shifts later entries down, so i-- makes the loop check the same index again;
        // two matches at 0 and 1 are both removed.
        for (int i = 0; i < audioObjects.Count; i++) {
            if (i >= 0) {
                if (audioObjects[i] != null && audioObjects[i].layer == ly) {
                    audioObjects.RemoveAt(i);
                    i--;
                }
            }
        }

    }

    public static void DeRegisterAudioSource(FAudioLayer ly, FSuperImposeTrack cmp) {
        if (audioObjects == null)
            return;

        for (int i = 0; i < audioObjects.Count; i++) {
            if (audioObjects[i] != null && audioObjects[i].layer == ly && audioObjects[i].imposeObj == cmp) {
                audioObjects.RemoveAt(i);
                return;
            }
        }

    }

    public static void RemoveAll() {
        if (audioObjects == null)
            return;
    }

    public static void SetMasterVolume(float vl) {
        generalVolume = vl;
        AudioListener.volume = generalVolume;
    }

    /// <summary>
    /// Writes to the prototype found by lookup and to the array element at the enum's numeric
    /// index, so the array order is expected to follow the enum. It then refreshes every layer
    /// except engines and wind.
    /// </summary>
    public static void SetVolume(FAudioLayer ly, float vl) {
        GetLayerPrototype(ly).layerVolume = vl;
        sharedController.layerPrototypes[(int)ly].layerVolume = vl;
        UpdateVolumes();
    }

    /// <summary>
    /// Like the per-layer overload, this one returns when audioObjects is null, and it skips
    /// engine and wind layers, whose volumes are set by the layer-specific paths.
    /// </summary>
    public static void UpdateVolumes() {
        if (audioObjects == null)
            return;
        for (int i = 0; i < audioObjects.Count; i++) {
            if (audioObjects[i] != null)
                if (audioObjects[i].layer != FAudioLayer.Engines && audioObjects[i].layer != FAudioLayer.AiEngines && audioObjects[i].layer != FAudioLayer.Wind && audioObjects[i].layer != FAudioLayer.DirectWind) {
                    audioObjects[i].UpdateVolume();
                }
        }
    }

    public static void UpdateVolumes(FAudioLayer ly) {
        if (audioObjects == null || audioObjects.Count == 0)
            return;

        for (int i = 0; i < audioObjects.Count; i++) {
            if (audioObjects[i] != null) {
                if (audioObjects[i].layer == ly) {
                    audioObjects[i].UpdateVolume();
                }
            }
        }
    }

    /// <summary>
    /// Reapplies saved volumes after each level load.
    /// </summary>
    public void OnLevelWasLoaded() {
        LoadGeneralVolumePrefs();
        LoadAllPrefs();
    }

    public void Start() {
        LoadGeneralVolumePrefs();
        LoadAllPrefs();

        audioObjectsTEMP = audioObjects;

        // From here on, emitters waiting in Update can register.
        ready = true;
        generalDoppler = _dopplerPrototype;
    }

    public void Awake() {
        RegisterEvents();
        if (sharedController == null)
            sharedController = this;
        // Forces the output sample rate to 22050 Hz and logs the value read back.
        AudioSettings.outputSampleRate = 22050;
        Debug.Log("Audio Output is: " + AudioSettings.outputSampleRate);
    }

    public void OnDestroy() {
        if (sharedController == this)
            sharedController = null;

        DeRegisterEvents();
    }

    /// <summary>
    /// Convenience wrapper with full weight by default and doppler 0.
    /// </summary>
    public static void PlayClipAtPosition(AudioClip clip, Vector3 position, FAudioLayer layer, float wVolume = 1.0f) {
        AudioSourceProps props = new AudioSourceProps();

        props.clip = clip;
        props.position = position;
        props.audioLayer = layer;
        props.wVolume = wVolume;
        props.doppler = 0;
        PlayClipAtPositionWithCustomProperties(props);
    }

    /// <summary>
    /// Puts every listed property back to a fixed default so a pooled source carries nothing over
    /// from its last use.
    /// </summary>
    public static void ResetAudioSource(AudioSource source) {
        source.enabled = true;
        source.bypassEffects = false;
        source.bypassListenerEffects = false;
        source.bypassReverbZones = false;
        source.clip = null;
        source.dopplerLevel = 1.0f;
        source.ignoreListenerPause = false;
        source.ignoreListenerVolume = false;
        source.loop = false;
        source.maxDistance = 500;
        source.minDistance = 1;
        source.mute = false;
        source.pan = 0;
        source.panLevel = 1.0f;
        source.pitch = 1.0f;
        source.playOnAwake = false;
        source.priority = 128;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.spread = 0;
        source.volume = 1.0f;
    }

    public static void PlayClipAtPositionWithCustomProperties(AudioSourceProps props) {
        if (props.clip != null) {

            TempAudioSource tempAudioSource = TempAudioSource.Allocate();

            // If the pool gives no valid source, nothing plays.
            if (tempAudioSource) {
                var source = tempAudioSource.audio;
                source.playOnAwake = false;
                // Layer volume times the per-call weight: a layer at 0.8 and wVolume 0.5 give 0.4.
                source.volume = GetLayerPrototype(props.audioLayer).GetVolume() * props.wVolume;
                source.dopplerLevel = props.doppler;

                // Applied after the volume and doppler above, so any of those the sound also sets
                // takes precedence.
                if (props.sound != null)
                    props.sound.ApplySettingsToAudioSource(source);

                source.clip = props.clip;
                tempAudioSource.PlayAtPosition(props.position);
                // The pooled source goes back to the pool after the clip's length.
                tempAudioSource.DisposeDelayed(props.clip.length);
            }

        } else {
            Debug.LogError("PlayClipAtPositionWithCustomProperties props.clip == null");
        }
    }

    /// <summary>
    /// Toggles a layer zero volume.
    /// </summary>
    /// <param name="ly">Audiolayer.</param>
    public static void ToggleLayer(FAudioLayer ly, bool state) {
        // A false state mutes the layer through zero mode; true lifts the mute.
        if (!state)
            GetLayerPrototype(ly).ToggleZeroMode(true);
        else
            GetLayerPrototype(ly).ToggleZeroMode(false);
        UpdateVolumes(ly);
    }

    public static void TogglePlayerSounds(bool state) {
        Debug.Log("TOGGLING PLAYERSOUNDS!!! IN STATE: " + state);
        if (!state) {
            GetLayerPrototype(FAudioLayer.Effects).ToggleZeroMode(true);
            GetLayerPrototype(FAudioLayer.Wind).ToggleZeroMode(true);
            GetLayerPrototype(FAudioLayer.Ambiental).ToggleZeroMode(true);
            GetLayerPrototype(FAudioLayer.DirectWind).ToggleZeroMode(true);
            GetLayerPrototype(FAudioLayer.Voip).ToggleZeroMode(true);
            GetLayerPrototype(FAudioLayer.ServoMotors).ToggleZeroMode(true);
        } else {
            GetLayerPrototype(FAudioLayer.Effects).ToggleZeroMode(false);
            // Wind is unmuted here only when rcP3 is set; otherwise it stays in zero mode.
            if (rcP3)
                GetLayerPrototype(FAudioLayer.Wind).ToggleZeroMode(false);
            GetLayerPrototype(FAudioLayer.Ambiental).ToggleZeroMode(false);
            GetLayerPrototype(FAudioLayer.DirectWind).ToggleZeroMode(false);
            GetLayerPrototype(FAudioLayer.Voip).ToggleZeroMode(false);
            GetLayerPrototype(FAudioLayer.ServoMotors).ToggleZeroMode(false);
        }

        UpdateVolumes(FAudioLayer.Effects);
        UpdateVolumes(FAudioLayer.Wind);
        UpdateVolumes(FAudioLayer.DirectWind);
        UpdateVolumes(FAudioLayer.Ambiental);
        UpdateVolumes(FAudioLayer.Voip);
        UpdateVolumes(FAudioLayer.ServoMotors);
    }

    public static FAudioLayerPrototype GetLayerPrototype(FAudioLayer ly) {
        if (sharedController != null) {
            for (int i = 0; i < sharedController.layerPrototypes.Length; i++) {
                if (sharedController.layerPrototypes[i].layer == ly)
                    return sharedController.layerPrototypes[i];
            }
        }

        // A missing layer is logged and a new prototype is appended, so later lookups find it.
        // With no controller or array, the new prototype is returned without being stored, so each
        // call makes another.
        Debug.LogError("Inexistant audio layer prototype for layer: " + ly);
        FAudioLayerPrototype newly = new FAudioLayerPrototype(ly);

        if (sharedController == null || sharedController.layerPrototypes == null)
            return newly;

        Array.Resize<FAudioLayerPrototype>(ref sharedController.layerPrototypes, sharedController.layerPrototypes.Length + 1);
        sharedController.layerPrototypes[sharedController.layerPrototypes.Length - 1] = newly;

        return newly;
    }

    public static void SetAllLayersVolumes(float vl) {
        // Each SetVolume call runs a full UpdateVolumes pass, so this walks the registry nine
        // times.
        SetVolume(FAudioLayer.Engines, vl);
        SetVolume(FAudioLayer.Effects, vl);
        SetVolume(FAudioLayer.GUI, vl);
        SetVolume(FAudioLayer.Ambiental, vl);
        SetVolume(FAudioLayer.Wind, vl);
        SetVolume(FAudioLayer.DirectWind, vl);
        SetVolume(FAudioLayer.Voip, vl);
        SetVolume(FAudioLayer.AiEngines, vl);
        SetVolume(FAudioLayer.ServoMotors, vl);
    }

    public static void SaveAllPrefs() {
        for (int i = 0; i < sharedController.layerPrototypes.Length; i++) {
            sharedController.layerPrototypes[i].Save();
        }
        SaveGeneralVolumePrefs();
    }

    public static void LoadAllPrefs() {
        for (int i = 0; i < sharedController.layerPrototypes.Length; i++) {
            // Each prototype loads its own saved value, and that layer's registered sources are
            // refreshed at once.
            sharedController.layerPrototypes[i].Load();
            UpdateVolumes(sharedController.layerPrototypes[i].layer);
        }
    }

    public static void SaveGeneralVolumePrefs() {
        FPlayerPrefs.SetFloat("GeneralVolume", generalVolume);
    }

    public static void LoadGeneralVolumePrefs() {
        if (FPlayerPrefs.HasKey("GeneralVolume")) {
            generalVolume = FPlayerPrefs.GetFloat("GeneralVolume");
            AudioListener.volume = generalVolume;
        } else {
            // With no saved value the master volume defaults to 1, and AudioListener.volume is
            // left unchanged.
            generalVolume = 1;
        }
    }

    /// <summary>
    /// Value type that pairs a pooled object with its AudioSource. As a struct, clearing fields on
    /// one copy leaves other copies holding the references.
    /// </summary>
    public struct TempAudioSource {

        public AudioSource audio;
        public FPoolableBehaviour pool;

        /// <summary>
        /// Both parts must be present; the implicit bool conversion below returns this, and the if
        /// checks in callers rely on it.
        /// </summary>
        public bool IsValid { get { return audio != null && pool != null; } }


        public static TempAudioSource Allocate() {

            TempAudioSource result = new TempAudioSource();
            // When the pool returns nothing, result stays invalid and converts to false.
            var temp = FGenObjectPool.GetInstanceOfType(FGenObjectPool.ObjType.AudioSource);
            result.pool = temp;

            if (temp) {
                AudioSource audio = temp.pooledComponent as AudioSource;
                result.audio = audio;
                if (audio) {
                    FMainAudioController.ResetAudioSource(audio);
                    
                }else
                    Debug.LogError("source == null");
            }

            return result;
        }
        
        public void PlayAtPosition(Vector3 position) {
            EnableAtPosition(position);
            audio.Play();
        }

        public void EnableAtPosition(Vector3 position) {
            pool.PoolEnable(position, Quaternion.identity, false);
        }

        public void Dispose() {
            pool.PoolDisable();
            audio = null;
            pool = null;
        }

        public void DisposeDelayed(float delay) {
            // PoolDisable is scheduled on the pool behaviour itself, so this copy can be cleared
            // at once while the sound keeps playing.
            pool.Invoke("PoolDisable", delay);
            pool = null;
            audio = null;
        }

        public static implicit operator bool(TempAudioSource self) {
            return self.IsValid;
        }
    }
    
}
