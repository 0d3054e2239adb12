/*
 * Base component for pooled instances, driven by FPoolManager. PoolSetup stores the ids and root,
 * then disables the instance. Enabling and disabling happen either at once (prepare, then finish)
 * or delayed: the prepare step runs now, the manager is told, and the matching Internal_Finish
 * method completes it later. The two delayed states live as bits in flags, and starting either
 * direction clears the other. Subclasses react through the virtual OnPool and OnWillRecycle hooks.
 */
using UnityEngine;

public class FPoolableBehaviour : MonoBehaviour
{
	public delegate void RecycleDelegate( FPoolableBehaviour item );
	
	/// <summary>
	/// Bit values for flags; delayedDisable uses 4 and delayedEnable uses 8.
	/// </summary>
	private const int kFlagPoolChoosen	= 1;
	private const int kFlagPoolEnabled	= 2;
	private const int kFlagDelayedDisable 	= 4;
	private const int kFlagEnableDelayed 	= 8;

	// Unique ID
	protected int 					prototypeId;
	protected int 					instanceId;

	protected int					flags				= 0x0;
	
	/// <summary>
	/// Packs recycle y in bits 0-15, recycle x in bits 16-31 and recyclePriority in bits 32-47.
	/// </summary>
	public  ulong					recycleBits			= 0;
	
	public	Transform				poolRoot			= null;
	public	Transform				thisTransform		= null;
	public	GameObject				cachedGameObject	= null;
	public	Component				pooledComponent		= null;

	// bools for external queries
	public bool						poolChoosen			= false;
	public bool						poolEnabled			= false;

	public	RecycleDelegate			onWillRecycle		= null;
	
	public Vector2i recycleCoords
	{
		get 
		{
			// Casting to short keeps 16 bits and restores the sign. For x=3, y=-1 the low bits
			// hold 0x0003FFFF, read back as 3 and -1.
			return new Vector2i( (short)(recycleBits >> 16), (short)recycleBits );
		}
		set 
		{
			// The mask keeps the upper 32 bits, and casting through ushort stops a negative
			// coordinate from spilling into other fields.
			recycleBits = ( recycleBits & 0xFFFFFFFF00000000 ) |
				( (ulong)( (ushort)value.x ) << 16 ) |
				( (ulong)( (ushort)value.y ) << 0 );
		}
	}
	
	public int recyclePriority
	{
		get 
		{
			return (short)( recycleBits >> 32 );
		}
		set 
		{
			// Only bits 32-47 are replaced, so values from -32768 to 32767 read back unchanged.
			recycleBits = ( recycleBits & 0xFFFF0000FFFFFFFF ) |
				( (ulong)( (ushort)value ) << 32);
		}
	}

	public bool delayedEnable
	{
		get	{ return ( flags & kFlagEnableDelayed ) == kFlagEnableDelayed; }
		protected set { flags = value ? ( flags | kFlagEnableDelayed ) : ( flags & ~kFlagEnableDelayed ); }
	}

	public bool delayedDisable 
	{
		get	{ return ( flags & kFlagDelayedDisable ) == kFlagDelayedDisable; }
		protected set { flags = value ? ( flags | kFlagDelayedDisable ) : ( flags & ~kFlagDelayedDisable ); }
	}
	
	private void Awake()
	{
		CacheReferences();
	}
	
	public void PoolSetup( int pId, int iId, Transform root )
	{
		prototypeId = pId;
		instanceId	= iId;
		poolRoot 	= root;

		CacheReferences();

		// With a root, the instance is also reparented under it.
		PoolDisable( poolRoot != null );
		
		OnPoolSetup();
	}
	
	protected virtual void OnPoolSetup()
	{
	}
	
	protected virtual void CacheReferences()
	{
		thisTransform		= transform;
		cachedGameObject 	= thisTransform.gameObject;
	}
	
	public void PoolEnableDelayed()
	{
		PoolEnableDelayed( thisTransform.position, thisTransform.rotation, false, null );
	}
	
	public void PoolEnableDelayed( Vector3 position, Quaternion rotation, bool setLocals = false, Transform parent = null )
	{
		// Cancels any pending disable. The guard below keeps the manager from being notified
		// twice.
		delayedDisable = false;
		
		if ( !delayedEnable )
		{
			delayedEnable = true;
			// Cleared so the later finish step calls OnPoolEnable.
			poolEnabled   = false;

			PoolEnablePrepare( position, rotation, setLocals, parent );
			
			FPoolManager.HandleInstanceDelayedEnable( this );
		}
	}
	
	public void PoolEnable()
	{
		PoolEnable( thisTransform.position, thisTransform.rotation, false, null );
	}
	
	public void PoolEnable( Vector3 position, Quaternion rotation, bool setLocals = false, Transform parent = null )
	{
		PoolEnablePrepare( position, rotation, setLocals, parent );

		Internal_FinishPoolEnable();
	}
	
	private void PoolEnablePrepare( Vector3 position, Quaternion rotation, bool setLocals, Transform parent )
	{
		// The parameterless overloads pass a null parent, which moves the instance to the scene
		// root.
		if ( thisTransform.parent != parent )
		{
			thisTransform.parent = parent;
		}
		
		if ( setLocals )
		{
			if ( thisTransform.localPosition != position )
			{
				thisTransform.localPosition = position;
			}
			if ( thisTransform.localRotation != rotation )
			{
				thisTransform.localRotation = rotation;
			}
		}
		else
		{
			if ( thisTransform.position != position )
			{
				thisTransform.position = position;
			}
			if ( thisTransform.rotation != rotation )
			{
				thisTransform.rotation = rotation;
			}
		}
	}
	
	private void OnEnable()
	{
		FPoolManager.OnInstanceEnabled( this );
	}
	
	public void Internal_FinishPoolEnable()
	{
		// The object is activated before OnPoolEnable runs.
		if ( !cachedGameObject.activeSelf )
		{
			cachedGameObject.SetActive( true );
		}
		
		// Guarded so repeated enables call OnPoolEnable only once.
		if ( !poolEnabled )
		{
			poolEnabled = true;
			OnPoolEnable();
		}
		
		delayedEnable = false;
		delayedDisable = false;
	}
	
	protected virtual void OnPoolEnable()
	{
	}
	
	public void PoolDisableDelayed()
	{
		PoolDisableDelayed( false );
	}
	
	public void PoolDisableDelayed( bool setParent )
	{
		delayedEnable = false;
		
		if ( !delayedDisable )
		{
			delayedDisable = true;

			PoolDisablePrepare( setParent );
			
			// The instance is released back to the pool now, although it stays active until the
			// manager finishes the disable.
			PoolRelease();
			
			FPoolManager.HandleInstanceDelayedDisable( this );
		}
	}
	
	public void PoolDisable()
	{
		PoolDisable( false );
	}
	
	public void PoolDisable( bool setParent )
	{
		PoolDisablePrepare( setParent );

		Internal_FinishPoolDisable();
	}
	
	private void PoolDisablePrepare( bool setParent )
	{
		if ( setParent )
		{
			PoolResetParent();
		}
	}
	
	private void OnDisable()
	{
		FPoolManager.OnInstanceDisabled( this );
	}
	
	public void Internal_FinishPoolDisable()
	{
		// OnPoolDisable runs while the object is still active.
		if ( poolEnabled )
		{
			poolEnabled = false;
	
			OnPoolDisable();
		}
		
		if ( cachedGameObject.activeSelf )
		{
			cachedGameObject.SetActive( false );
		}
		
		delayedDisable = false;
		delayedEnable = false;

		// Release happens last and only while poolChoosen is set.
		PoolRelease();
	}
	
	/// call this when this item is checked out
	/// pool will place this item back into the pool when instance is despawn
	public void PoolRelease()
	{
		if ( poolChoosen )		// only releases if it is already chosen
		{
			FPoolManager.ReleaseInstance( this );
		}
	}
	
	public void PoolResetParent()
	{
		if ( thisTransform.parent != poolRoot )
		{
			thisTransform.parent = poolRoot;
		}
	}
	
	protected virtual void OnPoolDisable()
	{
	}
	
	public void Internal_OnPoolRecycle()
	{
		poolEnabled   = false;
		delayedEnable = false;
		delayedDisable = false;

		// Resets state, then calls the hook and the one-shot onWillRecycle delegate, which is
		// cleared so it fires once.
		OnWillRecycle();
		
		if ( onWillRecycle != null )
		{
			onWillRecycle( this );
			onWillRecycle = null;
		}
	}
	
	protected virtual void OnWillRecycle()
	{
	}

	public int PoolGetPrototypeId()
	{
		return prototypeId;
	}
	
	public int PoolGetInstanceId()
	{
		return instanceId;
	}
	
	public FPoolManager.UIID PoolGetUIID()
	{
		return new FPoolManager.UIID( prototypeId, instanceId );
	}

    protected void OnDestroy()
    {
		// Drops the cached references when the object is destroyed.
		poolRoot 			= null;
		thisTransform		= null;
		cachedGameObject 	= null;
		pooledComponent		= null;
    }
};
