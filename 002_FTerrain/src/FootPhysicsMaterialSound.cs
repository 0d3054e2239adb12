using System;
using UnityEngine;

/// <summary>
/// Footstep sounds of an AI on one physic material, per foot.
/// </summary>
[Serializable]
public class FootPhysicsMaterialSound
{
	public PhysicMaterial material;
	public AudioClip leftFootClip;
	public AudioClip rightFootClip;
	
	public AudioClip GetClip(FootType type)
	{
		return type == FootType.Left ? leftFootClip : rightFootClip;
	}
}
