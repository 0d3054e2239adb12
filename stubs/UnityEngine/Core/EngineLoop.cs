// Stand-in for Unity's player loop (UnityEngine): Awake/OnEnable/Start/FixedUpdate/Update/LateUpdate/OnDisable/OnDestroy,
// coroutines, Invoke, Destroy at the end of the frame, simulated time and scene loading through builders the host registers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        class BehaviourState
        {
            public bool awoken, enabledCalled, started;
        }

        class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public float due, repeat;
        }

        class DestroyEntry
        {
            public Object obj;
            public float due;
        }

        /// <summary>Length of one simulated frame, in unscaled seconds.</summary>
        public static float frameDuration = 1f / 60f;
        public static bool quitRequested;

        internal static int sceneGeneration;
        static readonly Dictionary<Behaviour, BehaviourState> states = new Dictionary<Behaviour, BehaviourState>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<DestroyEntry> destroys = new List<DestroyEntry>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Component> pendingAwake = new List<Component>();
        static int buildDepth;
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly List<string> sceneOrder = new List<string>();
        static string pendingScene;
        static bool pendingAdditive;
        static readonly List<AsyncOperation> pendingSceneOps = new List<AsyncOperation>();
        internal static string loadedScene = "";
        static bool inFixedUpdate;

        // ---- host API ----
        public static void RegisterScene(string name, Action builder)
        {
            if (!sceneBuilders.ContainsKey(name))
            {
                sceneOrder.Add(name);
            }
            sceneBuilders[name] = builder;
        }

        /// <summary>Loads a registered scene now (what the player does with the first scene).</summary>
        public static void LoadSceneNow(string name)
        {
            DoLoadScene(name, false);
        }

        /// <summary>Creates objects as one unit: Awake and OnEnable run after the action, as after a scene or prefab is deserialized.</summary>
        public static void Build(Action action)
        {
            buildDepth++;
            try
            {
                action();
            }
            finally
            {
                buildDepth--;
                if (buildDepth == 0)
                {
                    FlushPendingAwake();
                }
            }
        }

        public static T Build<T>(Func<T> action)
        {
            T result = default(T);
            Build(() => { result = action(); });
            return result;
        }

        /// <summary>Runs frames until Application.Quit or the frame budget is spent.</summary>
        public static void Run(int maxFrames = int.MaxValue)
        {
            for (int i = 0; i < maxFrames && !quitRequested; i++)
            {
                Step();
            }
            if (quitRequested)
            {
                foreach (Behaviour b in behaviours.ToArray())
                {
                    Invoke(b, "OnApplicationQuit");
                }
            }
        }

        /// <summary>Runs frames until the condition holds; false if it did not within the budget.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Step();
            }
            return condition();
        }

        /// <summary>Runs frames for this much simulated (scaled) time.</summary>
        public static void RunFor(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end && !quitRequested)
            {
                Step();
            }
        }

        /// <summary>Destroys every object and clears the loop's state, the registered scenes and time (between tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (!go.destroyed && go.transform != null && go.transform.parent == null)
                {
                    go.DestroyNow();
                }
            }
            GameObject.all.Clear();
            Object.liveAssets.Clear();
            states.Clear();
            behaviours.Clear();
            invokes.Clear();
            destroys.Clear();
            coroutines.Clear();
            pendingAwake.Clear();
            pendingSceneOps.Clear();
            pendingScene = null;
            sceneBuilders.Clear();
            sceneOrder.Clear();
            buildDepth = 0;
            quitRequested = false;
            loadedScene = "";
            Time.ResetClock();
            Physics.ResetState();
            Network.ResetState();
            Input.ResetAll();
            GUI.ResetState();
            AudioListener.ResetState();
        }

        public static void Step()
        {
            if (WWW.inFlight > 0 || Network.PacesFrames)
            {
                Time.PaceRealTime();
            }
            Time.BeginFrame(frameDuration);
            RunStarts();
            Network.Pump();
            float fixedDt = Time.fixedDeltaTime;
            while (Time.timeScale > 0f && Time.fixedTime + fixedDt <= Time.time + 1e-6f)
            {
                Time.AdvanceFixed();
                inFixedUpdate = true;
                try
                {
                    ForEachActive("FixedUpdate");
                    Physics.Simulate(fixedDt);
                }
                finally
                {
                    inFixedUpdate = false;
                }
                ResumeCoroutines(c => c.waitFixed);
            }
            ForEachActive("Update");
            RunInvokes();
            ResumeCoroutines(c => c.waitFixed == false && c.waitEndOfFrame == false);
            ForEachActive("LateUpdate");
            Renderer.SendVisibility();
            // OnGUI runs once a frame, with a Repaint event only. Unity calls it several times a
            // frame, with a Layout event first and one call for each input event.
            Event.current = new Event { type = EventType.Repaint };
            ForEachActive("OnGUI");
            ResumeCoroutines(c => c.waitEndOfFrame);
            RunDestroys();
            RunSceneLoads();
        }

        internal static bool InFixedUpdate
        {
            get { return inFixedUpdate; }
        }

        // ---- lifecycle ----
        static BehaviourState StateOf(Behaviour b)
        {
            BehaviourState s;
            if (!states.TryGetValue(b, out s))
            {
                s = new BehaviourState();
                states[b] = s;
            }
            return s;
        }

        internal static void ComponentAdded(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null)
            {
                return;
            }
            behaviours.Add(b);
            StateOf(b);
            if (buildDepth > 0)
            {
                pendingAwake.Add(c);
            }
            else
            {
                Activate(b);
            }
        }

        static void FlushPendingAwake()
        {
            while (pendingAwake.Count > 0)
            {
                Component[] list = pendingAwake.ToArray();
                pendingAwake.Clear();
                foreach (Component c in list)
                {
                    if (!c.destroyed)
                    {
                        Activate((Behaviour)c);
                    }
                }
            }
        }

        static void Activate(Behaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            BehaviourState s = StateOf(b);
            if (!s.awoken)
            {
                s.awoken = true;
                Invoke(b, "Awake");
            }
            if (!b.destroyed && b.enabled && !s.enabledCalled && b.gameObject.activeInHierarchy)
            {
                s.enabledCalled = true;
                Invoke(b, "OnEnable");
            }
        }

        static void Deactivate(Behaviour b)
        {
            BehaviourState s = StateOf(b);
            if (s.enabledCalled)
            {
                s.enabledCalled = false;
                Invoke(b, "OnDisable");
            }
        }

        internal static void HierarchyActivationChanged(GameObject go, bool nowActive)
        {
            foreach (GameObject g in go.SelfAndDescendants(true).ToArray())
            {
                if (g.activeInHierarchy != nowActive)
                {
                    continue;
                }
                foreach (Behaviour b in g.components.OfType<Behaviour>().ToArray())
                {
                    if (nowActive)
                    {
                        if (buildDepth > 0)
                        {
                            if (!pendingAwake.Contains(b))
                            {
                                pendingAwake.Add(b);
                            }
                        }
                        else
                        {
                            Activate(b);
                        }
                    }
                    else
                    {
                        Deactivate(b);
                        if (b is MonoBehaviour)
                        {
                            StopAllCoroutines((MonoBehaviour)b);
                        }
                    }
                }
            }
        }

        internal static void BehaviourEnabledChanged(Behaviour b, bool value)
        {
            if (buildDepth > 0 && pendingAwake.Contains(b))
            {
                return;
            }
            if (value)
            {
                Activate(b);
            }
            else
            {
                Deactivate(b);
            }
        }

        internal static void ComponentDestroying(Component c, bool wasActive)
        {
            Behaviour b = c as Behaviour;
            if (b == null)
            {
                return;
            }
            BehaviourState s = StateOf(b);
            Deactivate(b);
            if (s.awoken)
            {
                Invoke(b, "OnDestroy");
            }
            if (b is MonoBehaviour)
            {
                StopAllCoroutines((MonoBehaviour)b);
                CancelInvoke((MonoBehaviour)b, null);
            }
            behaviours.Remove(b);
            states.Remove(b);
            pendingAwake.Remove(b);
        }

        static void RunStarts()
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                BehaviourState s;
                if (!b.destroyed && states.TryGetValue(b, out s) && s.awoken && !s.started && b.enabled && b.gameObject.activeInHierarchy)
                {
                    s.started = true;
                    object r = InvokeWithResult(b, "Start", null);
                    if (r is IEnumerator && b is MonoBehaviour)
                    {
                        StartCoroutine((MonoBehaviour)b, (IEnumerator)r, "Start");
                    }
                }
            }
        }

        static void ForEachActive(string message)
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                BehaviourState s;
                if (!b.destroyed && b.enabled && states.TryGetValue(b, out s) && s.started && b.gameObject.activeInHierarchy)
                {
                    Invoke(b, message);
                }
            }
        }

        // ---- reflection dispatch ----
        static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        static MethodInfo[] FindMethods(Type type, string name)
        {
            MethodInfo[] found;
            if (!methodCache.TryGetValue((type, name), out found))
            {
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1
                            && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition()))
                        {
                            list.Add(m);
                        }
                    }
                }
                found = list.ToArray();
                methodCache[(type, name)] = found;
            }
            return found;
        }

        internal static Type FindType(string name)
        {
            Type t;
            if (typeCache.TryGetValue(name, out t))
            {
                return t;
            }
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(x => x != null).ToArray();
                }
                t = types.FirstOrDefault(x => x.FullName == name) ?? types.FirstOrDefault(x => x.Name == name);
                if (t != null)
                {
                    break;
                }
            }
            typeCache[name] = t;
            return t;
        }

        /// <summary>Calls a message method (Awake, Update, ...) if the object has one; logs what it throws, as Unity does.</summary>
        public static bool Invoke(object target, string method)
        {
            return InvokeMessage(target, method, null, false);
        }

        /// <summary>Sends a message (SendMessage, OnLevelWasLoaded, ...); as in Unity, a method that is a coroutine starts as one.</summary>
        internal static bool InvokeMessage(object target, string method, object arg)
        {
            bool found;
            IEnumerator routine = InvokeCore(target, method, arg, true, out found) as IEnumerator;
            if (routine != null && target is MonoBehaviour)
            {
                StartCoroutine((MonoBehaviour)target, routine, method);
            }
            return found;
        }

        static bool InvokeMessage(object target, string method, object arg, bool withArg)
        {
            bool found;
            InvokeCore(target, method, arg, withArg, out found);
            return found;
        }

        internal static object InvokeWithResult(object target, string method, object arg)
        {
            bool found;
            return InvokeCore(target, method, arg, arg != null, out found);
        }

        static object InvokeCore(object target, string method, object arg, bool withArg, out bool found)
        {
            found = false;
            MethodInfo[] candidates = FindMethods(target.GetType(), method);
            MethodInfo chosen = null;
            foreach (MethodInfo m in candidates)
            {
                ParameterInfo[] ps = m.GetParameters();
                // A message without a value calls the method without parameters when there is one, as Unity does.
                if (ps.Length == 1 && withArg && (arg == null ? !ps[0].ParameterType.IsValueType && !candidates.Any(c => c.GetParameters().Length == 0) : ps[0].ParameterType.IsInstanceOfType(arg) || IsWidening(arg, ps[0].ParameterType)))
                {
                    chosen = m;
                    break;
                }
                if (ps.Length == 0 && chosen == null)
                {
                    chosen = m;
                }
            }
            if (chosen == null && candidates.Length > 0 && !withArg)
            {
                chosen = candidates.FirstOrDefault(m => m.GetParameters()[0].IsOptional);
            }
            if (chosen == null)
            {
                return null;
            }
            found = true;
            ParameterInfo[] cps = chosen.GetParameters();
            object[] args = cps.Length == 0 ? null : new[] { withArg ? (IsWidening(arg, cps[0].ParameterType) ? Convert.ChangeType(arg, cps[0].ParameterType) : arg) : cps[0].DefaultValue };
            try
            {
                return chosen.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // Reflection widens a number to a larger number type (an int to a float) when it calls a method, as Unity's SendMessage does.
        static bool IsWidening(object arg, Type to)
        {
            return arg != null && arg.GetType() != to && arg.GetType().IsPrimitive && to.IsPrimitive && arg.GetType() != typeof(bool) && to != typeof(bool)
                && Type.GetTypeCode(to) > Type.GetTypeCode(arg.GetType()) && to != typeof(char);
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { target = target, method = method, due = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(e => ReferenceEquals(e.target, target) && (method == null || e.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return invokes.Any(e => ReferenceEquals(e.target, target) && (method == null || e.method == method));
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.OrderBy(x => x.due).ToArray())
            {
                if (e.due > Time.time + 1e-6f || !invokes.Contains(e))
                {
                    continue;
                }
                if (e.target.destroyed)
                {
                    invokes.Remove(e);
                    continue;
                }
                if (e.repeat > 0f)
                {
                    e.due += e.repeat;
                }
                else
                {
                    invokes.Remove(e);
                }
                Invoke(e.target, e.method);
            }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                return null;
            }
            Coroutine c = new Coroutine(owner, routine, methodName);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(MonoBehaviour owner, object key)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (ReferenceEquals(c.owner, owner) && (ReferenceEquals(c, key) || ReferenceEquals(c.root, key) || (key is string && c.methodName == (string)key)))
                {
                    c.Finish();
                    coroutines.Remove(c);
                }
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (ReferenceEquals(c.owner, owner))
                {
                    c.Finish();
                    coroutines.Remove(c);
                }
            }
        }

        static void ResumeCoroutines(Func<Coroutine, bool> phase)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || !coroutines.Contains(c) || !phase(c) || c.startedFrame == Time.frameCount && !c.waitFixed && !c.waitEndOfFrame)
                {
                    continue;
                }
                if (c.owner.destroyed)
                {
                    c.Finish();
                    coroutines.Remove(c);
                    continue;
                }
                if (c.IsWaiting())
                {
                    continue;
                }
                Advance(c);
            }
        }

        static void Advance(Coroutine c)
        {
            c.startedFrame = Time.frameCount;
            c.ClearWait();
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.Finish();
                    coroutines.Remove(c);
                    return;
                }
                if (c.done)
                {
                    // stopped from inside its own step
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator && !(y is WWW))
                {
                    c.stack.Push((IEnumerator)y);
                    continue;
                }
                c.SetWait(y);
                return;
            }
            c.Finish();
            coroutines.Remove(c);
            // As in Unity, a coroutine that yielded on this one goes on in the same frame.
            foreach (Coroutine waiter in coroutines.ToArray())
            {
                if (waiter.WaitsOn(c) && !waiter.owner.destroyed)
                {
                    Advance(waiter);
                }
            }
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            destroys.Add(new DestroyEntry { obj = obj, due = Time.time + t });
        }

        static void RunDestroys()
        {
            foreach (DestroyEntry e in destroys.ToArray())
            {
                if (e.due <= Time.time + 1e-6f)
                {
                    destroys.Remove(e);
                    if (e.obj)
                    {
                        e.obj.DestroyNow();
                    }
                }
            }
        }

        // ---- scenes ----
        internal static int SceneIndex(string name)
        {
            return sceneOrder.IndexOf(name);
        }

        internal static string SceneName(int index)
        {
            return index >= 0 && index < sceneOrder.Count ? sceneOrder[index] : null;
        }

        internal static void RequestScene(string name, bool additive, AsyncOperation op)
        {
            if (name == null || !sceneBuilders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                if (op != null)
                {
                    op.Complete();
                }
                return;
            }
            pendingScene = name;
            pendingAdditive = additive;
            if (op != null)
            {
                op.sceneName = name;
                pendingSceneOps.Add(op);
            }
        }

        static void RunSceneLoads()
        {
            if (pendingScene == null)
            {
                return;
            }
            foreach (AsyncOperation op in pendingSceneOps)
            {
                if (!op.allowSceneActivation)
                {
                    op.SetProgress(0.9f);
                    return;
                }
            }
            string name = pendingScene;
            bool additive = pendingAdditive;
            pendingScene = null;
            AsyncOperation[] ops = pendingSceneOps.ToArray();
            pendingSceneOps.Clear();
            DoLoadScene(name, additive);
            foreach (AsyncOperation op in ops)
            {
                op.Complete();
            }
        }

        static void DoLoadScene(string name, bool additive)
        {
            if (!additive)
            {
                foreach (GameObject go in GameObject.all.ToArray())
                {
                    if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad)
                    {
                        go.DestroyNow();
                    }
                }
                foreach (DestroyEntry e in destroys.ToArray())
                {
                    if (!e.obj)
                    {
                        destroys.Remove(e);
                    }
                }
                loadedScene = name;
                Time.LevelLoaded();
            }
            sceneGeneration++;
            Object.loadingScene = true;
            try
            {
                Build(sceneBuilders[name]);
            }
            finally
            {
                Object.loadingScene = false;
            }
            if (!additive)
            {
                int index = SceneIndex(name);
                foreach (Behaviour b in behaviours.ToArray())
                {
                    if (!b.destroyed && b.gameObject.activeInHierarchy)
                    {
                        InvokeMessage(b, "OnLevelWasLoaded", index);
                    }
                }
            }
        }
    }
}
