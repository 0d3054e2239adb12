/*
 * Stores camera settings for one target, one entry per camera type, plus a fallback setting and an
 * optional linked player. Lookups return the first non-null entry whose type matches.
 */
using System;
using UnityEngine;

[Serializable]
public class FCameraTarget
{	
	public FCameraTargetType targetType;
	[SerializeField]
	public bool disabled;
	public FCameraTargetInfo[] camerasSettings;
	public FCameraTargetInfo defaultSetting;

	public bool connectedPlayer;
	public FPlayer player;

	public FCameraTarget()
	{
		
	}

	public FCameraTarget(Transform tgt)
	{			
		defaultSetting = new FCameraTargetInfo();
		defaultSetting.targetTransform = tgt;		
		defaultSetting.distance = 3;
		defaultSetting.height = 1;
	}
	
	public void SetPlayer(FPlayer pl)
	{
		player = pl;
		// Passing null clears the player link.
		connectedPlayer = player != null;
	}
	
	public void SetRigidbodyToAll(Rigidbody r)
	{
		if (camerasSettings != null && camerasSettings.Length > 0)
		{
			for (int a = 0; a < camerasSettings.Length; ++a)
			{
				if (camerasSettings[a] != null)
				{
					camerasSettings[a].targetRigidbody = r;
				}
			}
		}
	}

	public FCameraTargetInfo GetSetting(FCameraType tp)
	{
		// The fallback is returned, with a warning, only when the array is null or empty; a filled
		// array with no matching type returns null instead.
		if (camerasSettings == null || camerasSettings.Length == 0)
		{			
			if (defaultSetting != null)
			{
				Debug.LogWarning("FCameraTarget GetSetting, returning default setting");
				
				return defaultSetting;
			}
			
			return null;
		}
				
		for (int a = 0; a < camerasSettings.Length; ++a)
		{
			if (camerasSettings[a] != null && camerasSettings[a].type == tp)
			{
				return camerasSettings[a];
			}
		}
		
		return null;
	}
}
