// Stand-in for Unity's legacy particles and ParticleSystem (UnityEngine): draw nothing; keep the settings the game sets and count emitted particles until their lifetime ends.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleEmitter : Component
    {
        List<float> deaths = new List<float>();

        /// <summary>
        /// emit, minEmission and maxEmission are only stored. Nothing is emitted on its own, so
        /// particleCount counts only Emit calls. Unity's emitter spawns particles every second
        /// while emit is set.
        /// </summary>
        public bool emit { get; set; } = true;
        public float minEmission { get; set; } = 50f;
        public float maxEmission { get; set; } = 50f;
        public float minEnergy { get; set; } = 3f;
        public float maxEnergy { get; set; } = 3f;
        public Vector3 localVelocity { get; set; }
        public Vector3 worldVelocity { get; set; }

        public void Emit(int count)
        {
            deaths.RemoveAll(t => t <= Time.time);
            for (int i = 0; i < count; i++)
            {
                deaths.Add(Time.time + Random.Range(minEnergy, maxEnergy));
            }
        }

        public int particleCount
        {
            get { return deaths.FindAll(t => t > Time.time).Count; }
        }

    }

    public class ParticleAnimator : Component
    {
        public Vector3 rndForce { get; set; }
    }

    public class ParticleSystem : Component
    {
        enum State
        {
            Untouched, Playing, Paused, Stopped
        }

        List<float> deaths = new List<float>();
        State state;
        float playStart;

        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; } = true;
        public float duration { get; set; } = 5f;
        public bool enableEmission { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public float startLifetime { get; set; } = 5f;

        // An untouched system plays from the start when playOnAwake is set, as a looping system does in Unity.
        public bool isPlaying
        {
            get
            {
                if (state == State.Untouched)
                {
                    // A system that was never played and does not loop reads as not playing even
                    // with playOnAwake. Unity plays such a system for its duration once it wakes.
                    return playOnAwake && loop;
                }
                return state == State.Playing && (loop || Time.time < playStart + duration + startLifetime);
            }
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            if (!isPlaying)
            {
                playStart = Time.time;
            }
            state = State.Playing;
            ForChildren(withChildren, p => p.Play(false));
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            state = State.Stopped;
            ForChildren(withChildren, p => p.Stop(false));
        }

        public void Pause(bool withChildren)
        {
            state = State.Paused;
            ForChildren(withChildren, p => p.Pause(false));
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            deaths.Clear();
            ForChildren(withChildren, p => p.Clear(false));
        }

        public void Emit(int count)
        {
            deaths.RemoveAll(t => t <= Time.time);
            for (int i = 0; i < count; i++)
            {
                deaths.Add(Time.time + startLifetime);
            }
        }

        public int particleCount
        {
            get { return deaths.FindAll(t => t > Time.time).Count; }
        }

        void ForChildren(bool withChildren, System.Action<ParticleSystem> action)
        {
            if (!withChildren || gameObject == null)
            {
                return;
            }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (p != this)
                {
                    action(p);
                }
            }
        }
    }
}
