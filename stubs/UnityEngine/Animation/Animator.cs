// Stand-in for Unity's Animator (UnityEngine): no state machine; keeps the parameters and speed the game sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        Dictionary<string, float> parameters = new Dictionary<string, float>();

        public float speed { get; set; } = 1f;

        float Get(string name)
        {
            float v;
            return parameters.TryGetValue(name, out v) ? v : 0f;
        }

        public void SetTrigger(string name) { parameters[name] = 1f; }
        public void ResetTrigger(string name) { parameters[name] = 0f; }
        public void SetBool(string name, bool value) { parameters[name] = value ? 1f : 0f; }
        public bool GetBool(string name) { return Get(name) != 0f; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public float GetFloat(string name) { return Get(name); }

        // A copy made by Instantiate gets its own parameters.
        private void Awake()
        {
            parameters = new Dictionary<string, float>(parameters);
        }
    }
}
