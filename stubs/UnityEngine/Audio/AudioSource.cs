// Stand-in for Unity's AudioSource (UnityEngine): plays nothing to a device; keeps the state the game sets and tracks play state over
// simulated time. While it plays, the scripts on its object with OnAudioFilterRead get its output a buffer at a time (1024 frames,
// stereo, at the output rate): the clip's samples at the clip's own frequency (silence for a clip without any), or nothing for a source with no clip, whose
// filter makes the sound; what they leave is the source's output (GetOutputData).
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        const int FilterFrames = 1024, FilterChannels = 2;

        AudioClip clipValue;
        float filterPending;
        double filterCursor;
        float[] output = new float[FilterFrames * FilterChannels];
        MonoBehaviour[] filters;
        int componentCountAtLookup;
        float volumeValue = 1f, pitchValue = 1f, panLevelValue = 1f;
        bool playing, paused;
        float playStart, startPos, pausedPos, pendingTime, oneShotEnd = -1f;

        public bool loop { get; set; }
        /// <summary>
        /// mute, pan, spread, the distance and rolloff settings, the bypass flags and the listener
        /// flags are only kept. They change neither the play state nor the samples given to
        /// filters, where Unity applies them to what is heard.
        /// </summary>
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float pan { get; set; }
        public float spread { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }

        public AudioClip clip
        {
            get { return clipValue; }
            set
            {
                if (!ReferenceEquals(clipValue, value))
                {
                    Stop();
                }
                clipValue = value;
            }
        }

        public float volume
        {
            get { return volumeValue; }
            set { volumeValue = Mathf.Clamp01(value); }
        }

        public float panLevel
        {
            get { return panLevelValue; }
            set { panLevelValue = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return pitchValue; }
            set
            {
                Rebase();
                pitchValue = value;
            }
        }

        float ClipLength
        {
            get { return clipValue != null ? clipValue.length : 0f; }
        }

        // Position in the clip since the last (re)start, not wrapped.
        float RawPosition()
        {
            float elapsed = Time.time - playStart;
            // A negative pitch moves the position forward just as a positive one does, where Unity
            // plays the clip backwards.
            return elapsed <= 0f ? startPos : startPos + elapsed * Mathf.Abs(pitchValue);
        }

        void Rebase()
        {
            if (playing && !paused && Time.time > playStart)
            {
                startPos = RawPosition();
                playStart = Time.time;
            }
        }

        bool ClipRunning
        {
            get
            {
                if (!playing || clipValue == null)
                {
                    return false;
                }
                return paused || loop || RawPosition() < ClipLength;
            }
        }

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled)
                {
                    return false;
                }
                return ((ClipRunning || (playing && clipValue == null)) && !paused) || oneShotEnd > Time.time;
            }
        }

        public float time
        {
            get
            {
                if (!ClipRunning)
                {
                    return playing ? 0f : pendingTime;
                }
                if (paused)
                {
                    return pausedPos;
                }
                float pos = RawPosition();
                return loop && ClipLength > 0f ? pos % ClipLength : pos;
            }
            set
            {
                float t = Mathf.Clamp(value, 0f, ClipLength);
                if (!ClipRunning)
                {
                    playing = false;
                    pendingTime = t;
                }
                else if (paused)
                {
                    pausedPos = t;
                }
                else
                {
                    startPos = t;
                    playStart = Mathf.Max(playStart, Time.time);
                }
            }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (clipValue == null && Filters().Length == 0)
            {
                return;
            }
            startPos = ClipRunning ? 0f : pendingTime;
            filterCursor = (long)(startPos * (clipValue != null ? clipValue.frequency : AudioSettings.outputSampleRate));
            pendingTime = 0f;
            playStart = Time.time + Mathf.Max(0f, delay);
            playing = true;
            paused = false;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            pendingTime = 0f;
            oneShotEnd = -1f;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            PlayClipAtPoint(clip, position, 1f);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null)
            {
                return;
            }
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length);
        }

        /// <summary>The last buffer the source put out, one channel of it.</summary>
        public void GetOutputData(float[] samples, int channel)
        {
            // Only filter output fills this buffer. While its clip plays, a source whose object
            // never had an OnAudioFilterRead script gives zeros, where Unity hands back the clip's
            // sound. Asking for more than 1024 samples pads the front with zeros.
            for (int i = 0; i < samples.Length; i++)
            {
                int frame = FilterFrames - samples.Length + i;
                samples[i] = frame >= 0 ? output[frame * FilterChannels + channel] : 0f;
            }
        }

        // The scripts with OnAudioFilterRead, looked up again when the object's components change.
        MonoBehaviour[] Filters()
        {
            if (filters == null || componentCountAtLookup != gameObject.components.Count)
            {
                filters = GetComponents<MonoBehaviour>().Where(m => FilterMethod(m) != null).ToArray();
                componentCountAtLookup = gameObject.components.Count;
            }
            return filters.Where(m => m && m.enabled).ToArray();
        }

        static readonly System.Collections.Generic.Dictionary<System.Type, MethodInfo> filterMethods = new System.Collections.Generic.Dictionary<System.Type, MethodInfo>();

        static MethodInfo FilterMethod(MonoBehaviour m)
        {
            MethodInfo found;
            if (!filterMethods.TryGetValue(m.GetType(), out found))
            {
                found = m.GetType().GetMethod("OnAudioFilterRead", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(float[]), typeof(int) }, null);
                filterMethods[m.GetType()] = found;
            }
            return found;
        }

        // Audio runs on the wall clock's time, whatever the time scale.
        private void Update()
        {
            if (!isPlaying)
            {
                return;
            }
            MonoBehaviour[] filters = Filters();
            if (filters.Length == 0)
            {
                return;
            }
            filterPending += Time.unscaledDeltaTime * AudioSettings.outputSampleRate;
            while (filterPending >= FilterFrames)
            {
                filterPending -= FilterFrames;
                float[] data = new float[FilterFrames * FilterChannels];
                float[] samples = clipValue != null ? clipValue.samples : null;
                double step = clipValue != null ? (double)clipValue.frequency / AudioSettings.outputSampleRate : 1.0;
                for (int i = 0; samples != null && i < FilterFrames; i++)
                {
                    long at = (long)(filterCursor + i * step);
                    float v = loop || at < samples.Length ? samples[at % samples.Length] * volumeValue : 0f;
                    data[i * FilterChannels] = v;
                    data[i * FilterChannels + 1] = v;
                }
                filterCursor += FilterFrames * step;
                foreach (MonoBehaviour f in filters)
                {
                    try
                    {
                        FilterMethod(f).Invoke(f, new object[] { data, FilterChannels });
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                    }
                }
                output = data;
            }
        }

        // Unity starts a playOnAwake source each time it becomes enabled (first awake included) and stops it when disabled.
        private void OnEnable()
        {
            if (playOnAwake)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }
    }
}
