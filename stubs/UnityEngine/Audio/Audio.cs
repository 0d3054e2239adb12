// Stand-in for Unity's audio types other than AudioSource (UnityEngine): clips, listener, filters and settings as plain state holders; no microphone.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        int sampleCount, sampleRate = 44100;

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

    // No capture device: nothing is listed and nothing records.
    public static class Microphone
    {
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            return null;
        }

        public static void End(string deviceName)
        {
        }

        public static bool IsRecording(string deviceName)
        {
            return false;
        }

        public static int GetPosition(string deviceName)
        {
            return 0;
        }

        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = 0;
            maxFreq = 0;
        }
    }
}
