// Stand-in for Unity's legacy Animation, AnimationState and AnimationClip (UnityEngine): moves nothing; states keep time, speed, weight and play state over simulated time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8
    }

    public enum AnimationBlendMode
    {
        Blend = 0, Additive = 1
    }

    public class AnimationClip : Object
    {
        // No curves are set on a clip here, so it lasts no time.
        public float length
        {
            // Unity works out a clip's length in seconds from its curves, but this stub always
            // returns 0, so every AnimationState here also has length 0.
            get { return 0f; }
        }

        public WrapMode wrapMode { get; set; }
    }

    public class AnimationState
    {
        internal Animation owner;
        float timeValue;

        public string name { get; set; }
        public AnimationClip clip { get; internal set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; }
        public bool enabled { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        public int layer { get; set; }

        public float length
        {
            get { return clip != null ? clip.length : 0f; }
        }

        public float time
        {
            get { return timeValue; }
            set { timeValue = value; }
        }

        /// <summary>
        /// Because length is always 0 in this stub, normalizedTime always reads 0 and any write
        /// sets time to 0. In Unity it is time divided by the clip's length.
        /// </summary>
        public float normalizedTime
        {
            get { return length > 0f ? timeValue / length : 0f; }
            set { timeValue = value * length; }
        }

        internal WrapMode EffectiveWrapMode
        {
            get
            {
                WrapMode w = wrapMode != WrapMode.Default ? wrapMode : (owner != null ? owner.wrapMode : WrapMode.Default);
                if (w == WrapMode.Default && clip != null)
                {
                    w = clip.wrapMode;
                }
                return w == WrapMode.Default ? WrapMode.Once : w;
            }
        }

        internal AnimationState CopyFor(Animation newOwner)
        {
            AnimationState s = (AnimationState)MemberwiseClone();
            s.owner = newOwner;
            return s;
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> states = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }

        public AnimationState this[string name]
        {
            get { return Find(name); }
        }

        public bool isPlaying
        {
            get { return states.Exists(s => s.enabled); }
        }

        public IEnumerator GetEnumerator()
        {
            return states.ToArray().GetEnumerator();
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
            {
                Debug.LogError("AddClip: clip is null");
                return;
            }
            AnimationState s = Find(newName);
            if (s == null)
            {
                s = new AnimationState { owner = this, name = newName };
                states.Add(s);
            }
            s.clip = clip;
        }

        AnimationState Find(string name)
        {
            AnimationState s = states.Find(x => x.name == name);
            if (s == null && clip != null && clip.name == name)
            {
                AddClip(clip, name);
                s = states.Find(x => x.name == name);
            }
            return s;
        }

        public bool Play(string animation)
        {
            AnimationState target = Find(animation);
            if (target == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState s in states)
            {
                if (s != target && s.layer == target.layer && s.enabled)
                {
                    StopState(s);
                }
            }
            target.enabled = true;
            target.weight = 1f;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in states)
            {
                StopState(s);
            }
        }

        static void StopState(AnimationState s)
        {
            s.enabled = false;
            s.time = 0f;
        }

        // Applies the current state of the clips to the object; nothing to apply here.
        public void Sample()
        {
        }

        // A copy made by Instantiate gets its own states.
        private void Awake()
        {
            for (int i = 0; i < states.Count; i++)
            {
                if (states[i].owner != this)
                {
                    states[i] = states[i].CopyFor(this);
                }
            }
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            foreach (AnimationState s in states)
            {
                if (!s.enabled)
                {
                    continue;
                }
                s.time += dt * s.speed;
                WrapMode w = s.EffectiveWrapMode;
                // Length is 0 here, so a state with positive speed counts as ended on its first
                // Update: a Once state stops and rewinds at once, and a ClampForever state stays
                // pinned at time 0. In Unity both run for the clip's length.
                bool ended = s.speed >= 0f ? s.time >= s.length : s.time <= 0f;
                if (w == WrapMode.ClampForever)
                {
                    s.time = Mathf.Clamp(s.time, 0f, s.length);
                }
                else if (w == WrapMode.Once && ended && s.speed != 0f)
                {
                    StopState(s);
                }
            }
        }
    }
}
