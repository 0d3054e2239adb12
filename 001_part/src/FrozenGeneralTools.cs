/*
 * Static helpers append a value to a UnityScript Array only when no equal element is already
 * present, and read or write whole files as bytes.
 */
using System.IO;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang.Runtime;

[System.Serializable]
public class FrozenGeneralTools : MonoBehaviour {

	public static void StreamableLightmapAssign(Renderer renderer) {
		if (renderer && renderer.lightmapIndex >= 0) {
		}

	}

	/// <summary>
	/// The scan is linear, and the passed array is changed in place and returned as the same
	/// reference.
	/// </summary>
	public static Array ArrayAddWithCheck(int val, Array array) {
		for (int a = 0; a < array.length; a++) {
			if (RuntimeServices.EqualityOperator(array[a], val)) {
				return array;
			}
		}
		array.Add(val);
		return array;
	}

	public static Array ArrayAddWithCheck(Vector3 val, Array array) {
		for (int a = 0; a < array.length; a++) {
			// The cast throws if an element checked before a match is not a Vector3; Unity's ==
			// counts nearly equal vectors as equal.
			Vector3 cell = (Vector3)array[a];
			if (cell == val) {
				return array;
			}
		}
		array.Add(val);
		return array;
	}

	public static byte[] ReadFile(string path)
	{
		return File.ReadAllBytes(path);
	}

	public static bool WriteFile(byte[] bytes, string path) {
		File.WriteAllBytes(path, bytes);

		// Write failures come out as exceptions, so the method returns true whenever it returns at
		// all.
		return true;
	}

	public void Main() {}

}
