// Stand-in for Unity's GameObject (UnityEngine): components, active state, layer, tag, Find, SendMessage/BroadcastMessage by reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        // Every live GameObject, in creation order.
        internal static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        internal int sceneGeneration;
        bool activeSelfValue = true;
        Transform tr;

        /// <summary>
        /// Any integer is stored here, unlike Unity, which logs an error and keeps the old layer
        /// when the value is outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored here, even a tag that is not defined, unlike Unity, whose setter
        /// throws a UnityException for an undefined tag.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            sceneGeneration = EngineLoop.sceneGeneration;
            all.Add(this);
            if (withTransform)
            {
                tr = (Transform)AddComponent(typeof(Transform));
            }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return tr; }
        }

        internal void SetTransform(Transform t)
        {
            tr = t;
        }

        public bool activeSelf
        {
            get { return activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfValue)
                {
                    return false;
                }
                Transform p = tr != null ? tr.parent : null;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            bool nowActive = activeInHierarchy;
            if (wasActive != nowActive)
            {
                EngineLoop.HierarchyActivationChanged(this, nowActive);
            }
        }

        internal void SetActiveRaw(bool value)
        {
            activeSelfValue = value;
        }

        public void SetActiveRecursively(bool state)
        {
            SetActive(state);
            if (tr != null)
            {
                foreach (Transform c in tr.Children.ToArray())
                {
                    c.gameObject.SetActiveRecursively(state);
                }
            }
        }

        public bool CompareTag(string t)
        {
            return tag == t;
        }

        // ---- components ----
        public Component AddComponent(Type type)
        {
            if (type == null)
            {
                return null;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.AttachTo(this);
            if (c is Transform && tr == null)
            {
                tr = (Transform)c;
            }
            Serializer.FillDefaults(c);
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(rc.m_Type0) == null)
                {
                    AddComponent(rc.m_Type0);
                }
            }
            EngineLoop.ComponentAdded(c);
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(string className)
        {
            return AddComponent(EngineLoop.FindType(className));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(string type)
        {
            Type t = EngineLoop.FindType(type);
            return t == null ? null : GetComponent(t);
        }

        public Component[] GetComponents(Type type)
        {
            return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        public T[] GetComponents<T>()
        {
            return GetComponents(typeof(T)).Cast<T>().ToArray();
        }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            if (tr == null)
            {
                yield break;
            }
            foreach (Transform c in tr.Children.ToArray())
            {
                foreach (GameObject g in c.gameObject.SelfAndDescendants(includeInactive))
                {
                    yield return g;
                }
            }
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)GetComponentInChildren(typeof(T), false);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        internal IEnumerable<GameObject> SelfAndAncestors()
        {
            for (Transform t = tr; t != null; t = t.parent)
            {
                yield return t.gameObject;
            }
        }

        public Component GetComponentInParent(Type type)
        {
            return SelfAndAncestors().Where(g => g.activeInHierarchy).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive)
        {
            return SelfAndAncestors().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents(type)).ToArray();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        // ---- messages ----
        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed)
                {
                    received |= EngineLoop.InvokeMessage(c, methodName, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>
        /// The options argument is ignored and every object is sent DontRequireReceiver, so nothing
        /// is logged when no component answers, unlike Unity, which logs an error in that case
        /// under RequireReceiver.
        /// </summary>
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            foreach (GameObject g in SelfAndDescendants(false).ToArray())
            {
                g.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
            }
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                string first = path.Split('/')[0];
                foreach (GameObject root in all.Where(g => !g.destroyed && g.activeInHierarchy && g.tr != null && g.tr.parent == null && g.name == first).ToArray())
                {
                    Transform t = path == first ? root.tr : root.tr.Find(path.Substring(first.Length + 1));
                    if (t != null && t.gameObject.activeInHierarchy)
                    {
                        return t.gameObject;
                    }
                }
                return null;
            }
            return all.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.name == name);
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            if (tr != null)
            {
                foreach (Transform c in tr.Children.ToArray())
                {
                    c.gameObject.DestroyNow();
                }
            }
            bool wasActive = activeInHierarchy;
            foreach (Component c in components.ToArray())
            {
                EngineLoop.ComponentDestroying(c, wasActive);
            }
            foreach (Component c in components.ToArray())
            {
                c.destroyed = true;
            }
            if (tr != null && tr.parent != null)
            {
                tr.parent.Children.Remove(tr);
            }
            destroyed = true;
            all.Remove(this);
        }

        // ---- legacy component accessors (Unity 4) ----
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
    }
}
