using UnityEngine;
using System;

// this class is used for Features that queries prototypes like MassObjectGrid and DecalTile.
public class FInstancePatchManagerPool : FPool
{
	[Serializable]
	public class InstanceFilter
	{
		public int prototypeId;
        public FLocatorHandler.FLocatorInfo filter;
	}

    public InstanceFilter[] filters;

	static public FInstancePatchManagerPool sharedPool;

	#region Mono
	protected void OnEnable()
	{
        #if !UNITY_FLASH
		if (sharedPool == null)
		{
			sharedPool = this;
            CreatePools();
		}
        #else
        if (sharedPool == (Component)null)
        {
            sharedPool = this;
            CreatePools();
        }
        #endif
	}

	protected void OnDisable()
	{
        #if !UNITY_FLASH
		if (sharedPool == this)
		{
			sharedPool = null;
		}
        #else
        if (sharedPool == (Component)this)
        {
            sharedPool = null;
        }
        #endif
	}
	#endregion
}
