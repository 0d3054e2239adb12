/*
 * Concrete handler whose items are pooled prototype instances, kept as the scene's single such
 * handler. Enabling an item attaches an instance from the shared pool, or recycles the farthest
 * one when none is free. Disabling turns that instance off and detaches it. A per-prototype
 * recycle count, raised on each recycle and lowered on disable, caps how many instances can be
 * handed out. It is zeroed each time the grid is marked dirty.
 */
using UnityEngine;
using System;

public class FMassPoolObjectHandler : FMassObjectHandler<FPoolInstancePatchManager.PrototypeInstance>
{
	/// <summary>
	/// Limits the scene search to once; after a failed search Instance keeps returning null until
	/// Initialize claims the slot or Deinitialize resets it.
	/// </summary>
	private static bool m_Searched = false;
	private static FMassPoolObjectHandler m_Instance;
	private int[] recycleCounter;

	public static FMassPoolObjectHandler Instance
	{
		get {
			if(!m_Instance && !m_Searched)
			{	m_Searched = true;
				m_Instance = FindObjectOfType<FMassPoolObjectHandler>();
				if(!m_Instance)
				{	Debug.LogWarning("FMassPoolObjectHandler:Instance was requested, but was not found.");
				}
			}
			return m_Instance;
		}
	}

	//PRIVATE

	protected override void Initialize()
	{	base.Initialize();
		
		// The first handler to initialize claims the static slot and allocates one counter per
		// prototype; any other logs an error and destroys its GameObject.
		if(m_Instance == null || m_Instance == this)
		{	m_Instance = this;
			recycleCounter = new int[FPoolManager.MaxPrototypes];
			
		}
		else
		if(m_Instance != this)
		{	Debug.LogError("Useless Mass Pool Object Handler in scene.", gameObject);
			Destroy(gameObject);
		}
	}

	protected override void Deinitialize()
	{
		if(m_Instance == this)
		{	
			m_Instance = null;
			m_Searched = false;
			recycleCounter = null;
		}
		base.Deinitialize();
	}

	// API dependent

	protected override Vector3 GetItemPosition( FPoolInstancePatchManager.PrototypeInstance item)
	{
		return item.position;
	}

	protected override bool IsItemEnabled(FPoolInstancePatchManager.PrototypeInstance item)
	{
		// An item counts as enabled only while it has an instance and that instance is
		// pool-enabled.
		return item.instance && item.instance.poolEnabled;
	}

	protected override void DisableItem(FPoolInstancePatchManager.PrototypeInstance item, int priority)
	{	if(item.instance)
		{	if(item.instance.poolEnabled)
			{	item.instance.PoolDisable();

				// Decrement the recycle counter
				int proto = item.instance.PoolGetPrototypeId();
				if( recycleCounter[proto] > 0 )
					recycleCounter[proto]--;
			}
			// The instance is detached even if it was already off, so the next enable must fetch
			// one again.
			item.instance = null;
		}
	}

	protected override void EnableItem(FPoolInstancePatchManager.PrototypeInstance item, int priority)
	{	Vector2i itemCoords = GetWorldCellCoordsForItem(item);
		
		FPoolableBehaviour i = item.instance;

		/// Find an instance that is free, or can be recycled because is too far
		if( i == null )
		{	FPoolPrototype prototype = FInstancePatchManagerPool.sharedPool.poolPrototypes[item.poolId];

			// No instance is fetched once this prototype's recycle count has reached its pool
			// length.
			if( recycleCounter[prototype.prototypeId] < FPoolManager.GetPoolLength(prototype.prototypeId) ) 
			{	
				i = FInstancePatchManagerPool.sharedPool.GetInstance(item.poolId, false);

				if( !i )
				{	bool recycled;
					// When the pool has nothing free, an instance may be taken from another item,
					// chosen using the work grid center and this item's cell.
					i = FPoolManager.GetOrRecycleFarthest(prototype.prototypeId, worldWorkGridRect.center, itemCoords, out recycled);
					if(recycled)
					{	recycleCounter[prototype.prototypeId]++;

						if( i != null)
						{	Vector2i prevCoords = i.recycleCoords;
							if( prevCoords != itemCoords  )
							{	
								if(worldIndexGridRect.Contains(prevCoords))
								{	Cell prevCell = cellIndex[CELL_ID(prevCoords, worldIndexGridRect.position, worldIndexGridRect.width)];
									if( prevCell != null )
									{	Cell.ItemList ilist = prevCell[i.recyclePriority];
										if(ilist.enabledItems > 0) ilist.enabledItems--;
										else Debug.LogError("expected ilist.enabledItems > 0, got <= 0. cellCoords: " + prevCoords + " inst.recyclePriority: " + i.recyclePriority);
									}
								}
							}
						}
					}
				} 
			}

			/// Set instance registered on cell dictionary, and give it w ay to remove itself from cell when recycled
			if( i != null )
			{	item.instance = i;
				i.onWillRecycle = item.recycleDelegate;
			}
		}

		/// Enable it
		if( i != null )
		{	
			// Set the coordinates for recycling purposes
			i.recycleCoords = itemCoords;
			i.recyclePriority = priority;
			
			if(!i.poolEnabled)
			{	i.PoolEnable(item.position, item.rotation, false);
			}
		}
	}
   
	private void RecycleResetCounters()
    {   for(int i=0;i<recycleCounter.Length;i++)
            recycleCounter[i] = 0;
    }

	//Event Handlers

	protected override void OnWillSetDirty()
	{	base.OnWillSetDirty();
		// Recycle counts are zeroed whenever the grid is marked dirty, ahead of the next refresh
		// pass.
		RecycleResetCounters();
	}
}
