using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Object = UnityEngine.Object;

/// <summary>
/// Finds the objects of a type whose fields (and, with searchProps, properties) hold a given object
/// or an object of a given type, directly or inside an array or list. queryResources also searches
/// loaded assets and inactive objects, not only the scene's active ones.
/// </summary>
public static class FrozenMemoryTools
{
	const BindingFlags kInstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	public static ObjectWithRefs[] FindObjectsOfTypeWithRefsToType(Type targetType, Type refType, bool queryResources, bool searchProps)
	{
		return FindReferencers(targetType, queryResources, searchProps, v => refType.IsInstanceOfType(v));
	}

	public static ObjectWithRefs[] FindObjectsOfTypeWithRefsToObject(Type targetType, Object obj, bool queryResources, bool searchProps)
	{
		return FindReferencers(targetType, queryResources, searchProps, v => v is Object && (Object)v == obj);
	}

	static ObjectWithRefs[] FindReferencers(Type targetType, bool queryResources, bool searchProps, Predicate<object> isRef)
	{
		List<ObjectWithRefs> result = new List<ObjectWithRefs>();
		Object[] objects = queryResources ? Resources.FindObjectsOfTypeAll(targetType) : Object.FindObjectsOfType(targetType);
		List<VariableInfo> refs = new List<VariableInfo>();
		foreach (Object o in objects)
		{
			refs.Clear();
			foreach (VariableInfo vi in GetVariables(o.GetType(), searchProps))
			{
				if (HoldsRef(vi.GetValue(o), isRef))
					refs.Add(vi);
			}
			if (refs.Count > 0)
				result.Add(new ObjectWithRefs(o, refs.ToArray()));
		}
		return result.ToArray();
	}

	static IEnumerable<VariableInfo> GetVariables(Type type, bool searchProps)
	{
		// Walks the script classes only (private fields are listed on the class declaring them);
		// the engine's own members are not searched.
		for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
		{
			foreach (FieldInfo fi in t.GetFields(kInstanceMembers | BindingFlags.DeclaredOnly))
				yield return new VariableInfo(fi);

			if (searchProps)
			{
				foreach (PropertyInfo pi in t.GetProperties(kInstanceMembers | BindingFlags.DeclaredOnly))
				{
					if (pi.CanRead && pi.GetIndexParameters().Length == 0)
						yield return new VariableInfo(pi);
				}
			}
		}
	}

	static bool HoldsRef(object value, Predicate<object> isRef)
	{
		if (value == null)
			return false;
		if (isRef(value))
			return true;

		// Arrays and lists are searched one level deep; strings and engine objects (a Transform
		// lists its children) are not collections here.
		IEnumerable list = value as IEnumerable;
		if (list != null && !(value is string) && !(value is Object))
		{
			foreach (object item in list)
			{
				if (isRef(item))
					return true;
			}
		}
		return false;
	}
}
