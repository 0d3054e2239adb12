/*
 * Pairs a Unity object with its type name and one readable line per VariableInfo; a null object
 * leaves every field null.
 */
using UnityEngine;
using System;

#pragma warning disable 0108, 0219, 0162, 0164, 0168

[Serializable]
public class ObjectWithRefs
{
	public string name;
	public UnityEngine.Object target;
	public string[] props;
	
	public ObjectWithRefs(UnityEngine.Object t, VariableInfo[] varRefs)
	{
		if (t != null)
		{
			this.name = t.GetType().Name;
			this.target = t;
			props = new string[varRefs.Length];
			for (int i = 0; i < varRefs.Length; i++)
			{
				// Formatted as name.DeclaringType (VariableType), e.g. "speed.AccelerometerHandler
				// (System.Single)".
				props[i] = varRefs[i].Name + "." + varRefs[i].DeclaringType + " (" + varRefs[i].VariableType + ")";
			}
		}
	}
}
