// Stand-in for Unity's Object (UnityEngine): names, instance ids, "== null" after Destroy, Instantiate, Destroy at the end of the frame, Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public class Object
    {
        // As in Unity, objects a scene loads get positive ids and objects made at run time negative ones.
        static int nextInstanceId = 1;
        internal static bool loadingScene;
        // Every live object that is not a GameObject or a Component (assets made at run time), for FindObjectsOfType.
        internal static readonly List<Object> liveAssets = new List<Object>();

        int instanceId;
        string objName = "";
        internal bool destroyed;

        public Object()
        {
            instanceId = loadingScene ? nextInstanceId++ : -nextInstanceId++;
            if (!(this is GameObject) && !(this is Component))
            {
                liveAssets.Add(this);
            }
        }

        public virtual string name
        {
            get { return objName; }
            set { objName = value ?? ""; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object))
            {
                return false;
            }
            return this == o;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = IsAlive(a), aliveB = IsAlive(b);
            if (!aliveA && !aliveB)
            {
                return true;
            }
            if (!aliveA || !aliveB)
            {
                return false;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return IsAlive(o);
        }

        // ---- Instantiate ----
        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, null, null, false);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, position, rotation, null, false);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, null, null, false);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, position, rotation, null, false);
        }

        // ---- Destroy ----
        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        /// <summary>
        /// The allowDestroyingAssets flag is ignored, and any live object is destroyed at once.
        /// Unity refuses to destroy persistent assets unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            obj.DestroyNow();
        }

        internal Object CloneShallow()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = -nextInstanceId++;
            liveAssets.Add(copy);
            copy.AfterShallowClone();
            return copy;
        }

        // Lets an asset copy what it must not share with its original (pixels, property tables).
        internal virtual void AfterShallowClone()
        {
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
            liveAssets.Remove(this);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (go != null)
            {
                go.transform.root.gameObject.keepOnLoad = true;
            }
        }

        // ---- Find ----
        public static Object FindObjectOfType(Type type)
        {
            return FindObjectsOfType(type).FirstOrDefault();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return FindTyped(type, false);
        }

        // As in Unity, the array's own type is the asked type, so callers may cast it.
        internal static Object[] FindTyped(Type type, bool includeInactive)
        {
            Object[] found = FindAll(type, includeInactive).ToArray();
            if (!typeof(Object).IsAssignableFrom(type))
            {
                return found;
            }
            Array typed = Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return (Object[])typed;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindAll(typeof(T), false).Cast<T>().ToArray();
        }

        public static Object[] FindObjectsOfTypeIncludingAssets(Type type)
        {
            return FindTyped(type, true);
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
            foreach (Object o in liveAssets.ToArray())
            {
                if (!o.destroyed && type.IsInstanceOfType(o))
                {
                    yield return o;
                }
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serializer.FillDefaults(so);
            EngineLoop.Invoke(so, "Awake");
            EngineLoop.Invoke(so, "OnEnable");
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }
}
