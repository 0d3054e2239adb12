// Stand-in for Unity's audio types other than AudioSource (UnityEngine): clips, listener, filters and settings as plain state holders;
// the microphone is one device whose recording reads its samples from a WAV file named by a setting (silence when none).
using System;
using System.IO;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        int sampleCount, sampleRate = 44100;

        /// <summary>The samples (mono) of a recorded clip; null for the blank clips, which are silent.</summary>
        internal float[] samples;

        internal int frequency
        {
            get { return sampleRate; }
        }

        public float length
        {
            get { return sampleRate > 0 ? (float)sampleCount / sampleRate : 0f; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, sampleCount = lengthSamples, sampleRate = frequency };
        }
    }

    public class AudioListener : Behaviour
    {
        static float volumeValue = 1f;

        public static float volume
        {
            get { return volumeValue; }
            set { volumeValue = Mathf.Clamp01(value); }
        }

        public static bool pause { get; set; }

        internal static void ResetState()
        {
            volumeValue = 1f;
            pause = false;
        }
    }

    public class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }

    public class AudioLowPassFilter : Behaviour
    {
    }

    public class AudioReverbFilter : Behaviour
    {
    }

    public class AudioEchoFilter : Behaviour
    {
    }

    public class AudioChorusFilter : Behaviour
    {
    }

    public class AudioDistortionFilter : Behaviour
    {
    }

    public enum AudioRolloffMode
    {
        Logarithmic = 0, Linear = 1, Custom = 2
    }

    public static class AudioSettings
    {
        public static int outputSampleRate { get; set; } = 44100;
    }

    // One capture device (the default one, any name): it records from Start on, in real time; what it hears is the WAV file
    // wavPath names (16-bit PCM, its first channel, played in a loop at the asked frequency), silence when there is none.
    public static class Microphone
    {
        /// <summary>Stand-in only: the WAV file the microphone hears; set by the environment variable MICROPHONE_WAV.</summary>
        public static string wavPath = Environment.GetEnvironmentVariable("MICROPHONE_WAV");

        static AudioClip recording;
        static float startTime;
        static bool looping;

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            int length = lengthSec * frequency;
            recording = AudioClip.Create("Microphone", length, 1, frequency, false);
            recording.samples = new float[length];
            float[] heard = ReadWav(wavPath, frequency);
            for (int i = 0; heard.Length > 0 && i < length; i++)
            {
                recording.samples[i] = heard[i % heard.Length];
            }
            startTime = Time.unscaledTime;
            looping = loop;
            return recording;
        }

        public static void End(string deviceName)
        {
            recording = null;
        }

        public static bool IsRecording(string deviceName)
        {
            return recording != null && (looping || Time.unscaledTime - startTime < recording.length);
        }

        public static int GetPosition(string deviceName)
        {
            if (!IsRecording(deviceName))
            {
                return 0;
            }
            return (int)((Time.unscaledTime - startTime) * recording.frequency) % recording.samples.Length;
        }

        // 0 and 0: any frequency.
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = 0;
            maxFreq = 0;
        }

        static float[] ReadWav(string path, int frequency)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new float[0];
            }
            try
            {
                using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
                {
                    r.ReadBytes(12);
                    int channels = 1, rate = frequency, bits = 16;
                    while (true)
                    {
                        string chunk = new string(r.ReadChars(4));
                        int size = r.ReadInt32();
                        if (chunk == "fmt ")
                        {
                            byte[] fmt = r.ReadBytes(size);
                            channels = BitConverter.ToInt16(fmt, 2);
                            rate = BitConverter.ToInt32(fmt, 4);
                            bits = BitConverter.ToInt16(fmt, 14);
                        }
                        else if (chunk == "data" && bits == 16)
                        {
                            short[] pcm = new short[size / 2];
                            for (int i = 0; i < pcm.Length; i++)
                            {
                                pcm[i] = r.ReadInt16();
                            }
                            float[] heard = new float[(long)pcm.Length / channels * frequency / rate];
                            for (int i = 0; i < heard.Length; i++)
                            {
                                heard[i] = pcm[(long)i * rate / frequency * channels] / 32768f;
                            }
                            return heard;
                        }
                        else
                        {
                            r.ReadBytes(size);
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                Debug.LogWarning("Microphone: cannot read " + path + " (" + e.Message + "), recording silence");
                return new float[0];
            }
        }
    }
}
