/*
 * Builds every configured effect pool on Awake and serves effect instances through a static lookup
 * of the first pool matching the requested type, logging an error and returning null when no
 * manager or pool exists.
 */
using UnityEngine;

public class FEffectsPoolsManager : MonoBehaviour
{
	public static FEffectsPoolsManager instance;//статик для синглтона

	public FPool_Effects[] pools;

	//PUBLIC INTERFACE

	public static FPoolableBehaviour GetInstance(PoolEffectType tp,int prototypeId)
	{
		if(instance == null)
		{
			Debug.LogError("FEffectsPoolsManages  no STATIC singleton  on GetInstance");
			return null;
		}


		// Linear scan, so a duplicate effect type leaves later pools unreachable.
		for(int i = 0; i < instance.pools.Length;++i)
		{
			if(instance.pools[i].effectType == tp)
				return instance.pools[i].GetInstance(prototypeId, false);
		}

		Debug.LogError("FEffectsPoolsManages  no instance from pool on GetInstance");
		return null;
	}

	public void Awake()
	{
		// A second manager leaves the first as the static one but still builds its own pools.
		if(instance == null)
			instance = this;
		
		if(pools != null)
		{
			for(int i = 0; i < pools.Length;++i)
			{
				pools[i].CreatePools();
			}
		}

	}

	
	public void OnDestroy ()
	{

		if(instance == this)//чтобы заново ставилась при рестарте сцены статика !!
			instance = null;
		
	}
}
