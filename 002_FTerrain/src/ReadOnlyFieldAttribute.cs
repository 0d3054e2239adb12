using UnityEngine;

/// <summary>
/// Inspector marker: the field is shown but not editable (its drawer is editor-only).
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field)]
public class ReadOnlyFieldAttribute : PropertyAttribute
{
}
