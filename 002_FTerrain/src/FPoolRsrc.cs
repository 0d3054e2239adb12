/*
 * Binds a resource path to a pooled prototype and forwards every pool operation to FPoolManager by
 * its prototypeId, where -1 means no prototype has been created yet.
 */
using UnityEngine;

[System.Serializable]
public class FPoolRsrc
{
	public string 		resourcePath	= null;
	[ReadOnlyField]
	public GameObject	prototype		= null;
	[ReadOnlyField]
	public int			prototypeId		= -1;
	
	public FPoolRsrc()
	{
	}
	
	public bool CreatePrototypeAndPool<TComponent,TPoolableBehaviour>( int poolSize, Transform poolRoot = null )
		where TComponent : Component
		where TPoolableBehaviour : FPoolableBehaviour
	{
		// The && short-circuits, so the pool is created only when a prototype id was obtained.
		return CreatePrototype<TComponent,TPoolableBehaviour>() && CreatePool( poolSize, poolRoot );
	}
	
	public bool CreatePrototype<TComponent,TPoolableBehaviour>()
		where TComponent : Component
		where TPoolableBehaviour : FPoolableBehaviour
	{
		// An existing prototype is reused, so repeated calls create it only once.
		if ( prototypeId < 0 )
 		{
			prototypeId = FPoolManager.CreatePrototype<TComponent,TPoolableBehaviour>( resourcePath, null );
		}
		return ( prototypeId >= 0 );
	}
	
	public bool CreatePool( int poolSize, Transform poolRoot = null )
	{
		return FPoolManager.CreatePool( prototypeId, poolSize, poolRoot );
	}
	
	public void SetupPoolItems( System.Action<FPoolableBehaviour> delegateFunction )
	{
		FPoolManager.IteratePool( prototypeId, delegateFunction );
	}
	
	public void DestroyPool()
	{
		FPoolManager.DestroyPool( prototypeId, false );
	}
	
	public void DestroyPrototypeAndItsPool()
	{
		// prototypeId is passed by ref so the manager can update the stored id.
		FPoolManager.DestroyPrototypeAndItsPool( ref prototypeId, true );
	}
}
