// Stand-in for Unity's Animator (UnityEngine): no state machine; keeps the parameters and speed the game sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        Dictionary<string, float> parameters = new Dictionary<string, float>();

        public void SetTrigger(string name) { parameters[name] = 1f; }

        // A copy made by Instantiate gets its own parameters.
        private void Awake()
        {
            parameters = new Dictionary<string, float>(parameters);
        }
    }
}
