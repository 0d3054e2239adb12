// Stand-in helper (no Unity counterpart): runs actions at the next frame, for engine replies Unity delivers asynchronously (network messages, LoadAsync).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class NextFrame
    {
        struct Entry
        {
            public int frame;
            public Action action;
        }

        static readonly List<Entry> pending = new List<Entry>();
        static NextFrameRunner runner;

        internal static void Post(Action action)
        {
            if (runner == null)
            {
                // The runner is gone after EngineLoop.Reset: what was queued before belongs to the old world.
                pending.Clear();
                GameObject go = new GameObject("__StandInNextFrame");
                go.hideFlags = HideFlags.HideAndDontSave;
                Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<NextFrameRunner>();
            }
            pending.Add(new Entry { frame = Time.frameCount, action = action });
        }

        internal static void Clear()
        {
            pending.Clear();
        }

        internal static void RunDue()
        {
            int now = Time.frameCount;
            List<Entry> due = pending.FindAll(e => e.frame < now);
            if (due.Count == 0)
            {
                return;
            }
            pending.RemoveAll(e => e.frame < now);
            foreach (Entry e in due)
            {
                try
                {
                    e.action();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
    }

    internal sealed class NextFrameRunner : MonoBehaviour
    {
        void Update()
        {
            NextFrame.RunDue();
        }
    }
}
