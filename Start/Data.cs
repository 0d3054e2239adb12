using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// Plays Unity's deserializer for the scenes' data objects: a new object whose unset serialized
	/// fields hold what a scene file would give them (empty strings, arrays and lists, new
	/// [Serializable] objects); and the text assets under Resources, read line by line.
	/// </summary>
	public static class Data
	{
		public static T New<T>(Action<T> set = null) where T : class
		{
			T o = (T)Create(typeof(T));
			Fill(o, 0);
			if (set != null)
			{
				set(o);
			}
			return o;
		}

		static object Create(Type t)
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

		static void Fill(object o, int depth)
		{
			if (depth > 7)
			{
				return;
			}
			for (Type t = o.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) || f.GetValue(o) != null)
					{
						continue;
					}
					Type ft = f.FieldType;
					if (ft == typeof(string))
					{
						f.SetValue(o, "");
					}
					else if (ft.IsArray && ft.GetArrayRank() == 1)
					{
						f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
					}
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
					{
						f.SetValue(o, Activator.CreateInstance(ft));
					}
					else if (ft.IsClass && ft.IsSerializable && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
						&& !ft.IsAbstract && !(ft.Namespace ?? "").StartsWith("System"))
					{
						object v = Create(ft);
						f.SetValue(o, v);
						Fill(v, depth + 1);
					}
				}
			}
		}

		/// <summary>
		/// The lines of a text asset under Resources, without blank lines and '#' comments, each split
		/// at '|'.
		/// </summary>
		public static List<string[]> Table(string resource)
		{
			List<string[]> rows = new List<string[]>();
			TextAsset asset = Resources.Load<TextAsset>(resource);
			if (asset == null)
			{
				Debug.LogError("Start: missing resource " + resource);
				return rows;
			}
			using (StringReader r = new StringReader(asset.text))
			{
				string line;
				while ((line = r.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length == 0 || line.StartsWith("#"))
					{
						continue;
					}
					string[] cells = line.Split('|');
					for (int i = 0; i < cells.Length; i++)
					{
						cells[i] = cells[i].Trim();
					}
					rows.Add(cells);
				}
			}
			return rows;
		}
	}
}
