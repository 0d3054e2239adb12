using UnityEngine;

/// <summary>
/// The F target prop class. It defines a target property.
/// </summary>
[System.Serializable]
public class FTargetProp
{
	public enum Type
	{
		Undefined,
		Ground,
		Air,
		Submerged,
		Static,
	}
	
	/// <summary>
	/// The type of target this property represents.
	/// </summary>
	public Type type = Type.Undefined;
	
	/// <summary>
	/// An utilitary float value.
	/// </summary>
	public float value = 1f;
}
