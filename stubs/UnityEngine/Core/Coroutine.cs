// Stand-in for Unity's coroutine types (UnityEngine): Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate, AsyncOperation.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, waitFixed, waitEndOfFrame;
        internal int startedFrame;
        object waitingOn;
        float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            root = routine;
            this.methodName = methodName;
            stack.Push(routine);
        }

        internal void Finish()
        {
            done = true;
            stack.Clear();
        }

        internal void ClearWait()
        {
            waitingOn = null;
            waitFixed = waitEndOfFrame = false;
        }

        internal void SetWait(object y)
        {
            waitingOn = y;
            if (y is WaitForSeconds)
            {
                resumeAt = Time.time + ((WaitForSeconds)y).seconds;
            }
            waitFixed = y is WaitForFixedUpdate;
            waitEndOfFrame = y is WaitForEndOfFrame;
        }

        internal bool WaitsOn(Coroutine other)
        {
            return !done && ReferenceEquals(waitingOn, other);
        }

        internal bool IsWaiting()
        {
            if (waitingOn is WaitForSeconds)
            {
                return Time.time + 1e-6f < resumeAt;
            }
            if (waitingOn is Coroutine)
            {
                return !((Coroutine)waitingOn).done;
            }
            if (waitingOn is AsyncOperation)
            {
                return !((AsyncOperation)waitingOn).isDone;
            }
            if (waitingOn is WWW)
            {
                return !((WWW)waitingOn).isDone;
            }
            return false;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool isDoneValue;
        /// <summary>
        /// SetProgress and Complete store this, but nothing public reads it, where Unity's
        /// AsyncOperation exposes progress.
        /// </summary>
        float progressValue;
        internal string sceneName;

        public bool isDone
        {
            get { return isDoneValue; }
        }

        public bool allowSceneActivation { get; set; } = true;

        internal void SetProgress(float p)
        {
            progressValue = p;
        }

        internal void Complete()
        {
            progressValue = 1f;
            isDoneValue = true;
        }
    }
}
