// Stand-in for Unity's serializer (UnityEngine): the defaults AddComponent leaves in serialized fields, and the copy Instantiate makes of an object tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsEngineType(Type t)
        {
            return t.Assembly == typeof(Object).Assembly;
        }

        // The fields Unity serializes on an object of this type: public or [SerializeField], not static, const, readonly or [NonSerialized], of a type it can serialize.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] fields;
            if (fieldCache.TryGetValue(type, out fields))
            {
                return fields;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && !IsEngineType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Compiler-generated fields are skipped, so an auto-property backing field
                    // marked [field: SerializeField] is neither defaulted nor copied. Unity
                    // serializes such a field.
                    if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(CompilerGeneratedAttribute), false))
                    {
                        continue;
                    }
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType, 0))
                    {
                        list.Add(f);
                    }
                }
            }
            fields = list.ToArray();
            fieldCache[type] = fields;
            return fields;
        }

        static bool IsSerializableType(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return depth == 0 && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return depth == 0 && IsSerializableType(t.GetGenericArguments()[0], depth + 1);
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer)
            {
                return false;
            }
            if (t.IsValueType)
            {
                return IsEngineType(t) || t.IsSerializable;
            }
            return t.IsSerializable && !t.IsGenericTypeDefinition && t.Namespace != "System" && !(t.Namespace ?? "").StartsWith("System.");
        }

        static bool IsPlainSerializableClass(Type t)
        {
            return t.IsClass && !t.IsArray && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
                && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        }

        internal static object NewInstance(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        /// <summary>Null serialized fields become what Unity's serializer leaves: empty strings, arrays and lists, new [Serializable] objects.</summary>
        internal static void FillDefaults(object o)
        {
            FillDefaults(o, 0);
        }

        static void FillDefaults(object o, int depth)
        {
            // This stub stops after 8 nested levels of serialized classes (depth 0 to 7). Unity's
            // serializer goes down to its limit of 10 levels.
            if (depth > 7)
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(o.GetType()))
            {
                Type t = f.FieldType;
                object v = f.GetValue(o);
                if (v != null)
                {
                    if (t.IsClass && IsPlainSerializableClass(t))
                    {
                        FillDefaults(v, depth + 1);
                    }
                    continue;
                }
                if (t == typeof(string))
                {
                    f.SetValue(o, "");
                }
                else if (t.IsArray)
                {
                    f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                }
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    f.SetValue(o, Activator.CreateInstance(t));
                }
                else if (IsPlainSerializableClass(t))
                {
                    object inst = NewInstance(t);
                    f.SetValue(o, inst);
                    FillDefaults(inst, depth + 1);
                }
            }
        }
    }

    internal static class Cloner
    {
        static readonly HashSet<string> engineStateFields = new HashSet<string> { "instanceId", "destroyed", "owner", "parentTr", "Children", "components" };

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent, bool worldSpace)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject rootGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (rootGo == null)
            {
                Object copy = original.CloneShallow();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject cloneRoot = null;
            EngineLoop.Build(() =>
            {
                cloneRoot = CloneTree(rootGo, null, map);
                cloneRoot.name = rootGo.name + "(Clone)";
                foreach (KeyValuePair<object, object> pair in map.ToArray())
                {
                    if (pair.Key is Component)
                    {
                        CopyFields(pair.Key, pair.Value, map, 0);
                    }
                }
                Transform t = cloneRoot.transform;
                if (parent != null)
                {
                    t.SetParent(parent, worldSpace);
                }
                if (position.HasValue)
                {
                    t.position = position.Value;
                }
                if (rotation.HasValue)
                {
                    t.rotation = rotation.Value;
                }
                foreach (object c in map.Values.ToArray())
                {
                    if (c is Component)
                    {
                        EngineLoop.ComponentAdded((Component)c);
                    }
                }
            });
            return original is GameObject ? cloneRoot : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.name, false);
            map[src] = go;
            go.layer = src.layer;
            go.tag = src.tag;
            go.isStatic = src.isStatic;
            go.SetActiveRaw(src.activeSelf);
            foreach (Component c in src.components)
            {
                if (c.destroyed)
                {
                    continue;
                }
                Component nc = (Component)Serializer.NewInstance(c.GetType());
                nc.AttachTo(go);
                if (nc is Transform)
                {
                    go.SetTransform((Transform)nc);
                }
                map[c] = nc;
            }
            if (parent != null)
            {
                go.transform.AttachRaw(parent);
            }
            foreach (Transform child in src.transform.Children)
            {
                CloneTree(child.gameObject, go.transform, map);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (!Serializer.IsEngineType(t))
                {
                    continue;
                }
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!engineStateFields.Contains(f.Name) && !f.IsInitOnly)
                    {
                        f.SetValue(dst, Remap(f.GetValue(src), map, depth));
                    }
                }
            }
            foreach (FieldInfo f in Serializer.SerializedFields(src.GetType()))
            {
                f.SetValue(dst, Remap(f.GetValue(src), map, depth));
            }
        }

        static object Remap(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum || v is Delegate)
            {
                return v;
            }
            object mapped;
            if (map.TryGetValue(v, out mapped))
            {
                return mapped;
            }
            if (v is AnimationCurve)
            {
                return new AnimationCurve(((AnimationCurve)v).keys);
            }
            if (v is Object || v.GetType().IsValueType || depth > 7)
            {
                return v;
            }
            Type t = v.GetType();
            if (t.IsArray)
            {
                Array a = (Array)v;
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    copy.SetValue(Remap(a.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v)
                {
                    copy.Add(Remap(e, map, depth + 1));
                }
                return copy;
            }
            if (t.IsSerializable && (t.Namespace == null || !t.Namespace.StartsWith("System")))
            {
                object copy = Serializer.NewInstance(t);
                // Recording the copy in map means two fields that held the same plain
                // [Serializable] object share one copy in the clone. Without [SerializeReference],
                // Unity's serializer gives each field its own separate copy.
                map[v] = copy;
                foreach (FieldInfo f in Serializer.SerializedFields(t))
                {
                    f.SetValue(copy, Remap(f.GetValue(v), map, depth + 1));
                }
                return copy;
            }
            return v;
        }
    }
}
