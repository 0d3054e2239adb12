/*
 * Wraps either a reflected field or a property behind one set of name, type and flag fields and
 * one GetValue call. Each constructor sets one of f and p and clears the other. GetValue reads
 * from the field when present, otherwise from the property, and returns null for a null target.
 */
using UnityEngine;
using System;
using System.Reflection;
using Boo.Lang.Runtime;

#pragma warning disable 0108, 0219, 0162, 0164, 0168

[Serializable]
public class VariableInfo
{
	protected System.Reflection.FieldInfo f;
	protected System.Reflection.PropertyInfo p;
	public string Name;
	public Type VariableType;
	public Type DeclaringType;
	public bool IsPublic;
	public bool IsPrivate;
	public bool IsStatic;
	public bool IsClass;
	
	public virtual System.Object GetValue(System.Object o)
	{
		if (o == null)
		{
			return null;
		}
		
		if (f != null)
		{
			return f.GetValue(o);
		}
		else
		{
			if (p != null)
			{
				try
				{
					// Passes null as the index, which suits non-indexed properties; every
					// exception is swallowed and the method returns null, and only UnityException
					// also logs the object as a detached component.
					return p.GetValue(o, null);
				}
				catch (ArgumentException)
				{
				}
				catch (UnityException)
				{
					Debug.LogWarning("Detached component: " + o);
				}
				catch (Exception)
				{
				}
			}
			
			return null;
		}
	}
	
	public virtual void GetAttributes()
	{
		
	}
	
	public VariableInfo(System.Reflection.FieldInfo fi)
	{
		this.f = fi;
		this.p = null;
		if (fi != null)
		{
			this.Name = fi.Name;
			this.VariableType = fi.FieldType;
			this.DeclaringType = fi.DeclaringType;
			this.IsPublic = fi.IsPublic;
			this.IsPrivate = fi.IsPrivate;
			this.IsStatic = fi.IsStatic;
			// IsClass is set to false by both constructors.
			this.IsClass = false;
		}
	}
	
	public VariableInfo(System.Reflection.PropertyInfo pi)
	{
		this.f = null;
		this.p = pi;
		if (pi != null)
		{
			this.Name = pi.Name;
			this.VariableType = pi.PropertyType;
			this.DeclaringType = pi.DeclaringType;
			// The access and static flags are fixed at false for properties, whatever the
			// accessors actually are.
			this.IsPublic = false;
			this.IsPrivate = false;
			this.IsStatic = false;
			this.IsClass = false;
		}
	}
	
}
