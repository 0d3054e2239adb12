using System;
using UnityEngine;

public class FPoolInstancePatchManager : MonoBehaviour
{
    [Serializable]
    public sealed class PrototypeInstance
    {
        public int poolId;
        public Vector3 position;
        public Quaternion rotation;

        [ReadOnlyFieldAttribute]
        public FPoolableBehaviour instance = null;

        private FPoolableBehaviour.RecycleDelegate m_recycleDelegate = null;

        public FPoolableBehaviour.RecycleDelegate recycleDelegate 
        {
            get
            {
                if (m_recycleDelegate == null)
                {
                    m_recycleDelegate = OnWillRecycleInstance;
                }

                return m_recycleDelegate;
            }
        }

        public void OnWillRecycleInstance(FPoolableBehaviour inst)
        {
            if (inst == instance)
            {
                instance = null;
            }
        }
    }

    [Serializable]
    public struct PrototypeInstancePool
    {
        public int poolId;
        public int enabledCount;
        public int instanceIndex;
        public int instancesPerFrame;

        public FPoolInstancePatchManager.PrototypeInstance[] instances;
    }

    public FInstancePatchManagerPool pool = null;
    public int instancesPerFrame;
    public PrototypeInstance[] instances;
    public PrototypeInstancePool[] poolInstances;

    int instanceIndex = 0;
    int enabledCount = 0;

    static int totalThisFrame = 0;
    static int frameCount = 0;

    #region Mono
    protected void OnEnable()
    {
        if (!pool)
        {
            pool = FInstancePatchManagerPool.sharedPool;
        }

        if (instancesPerFrame <= 0)
        {
            instancesPerFrame = instances.Length;
        }

        for (int pl = 0; pl < poolInstances.Length; ++pl)
        {
            if (poolInstances[pl].instancesPerFrame <= 0)
            {
                poolInstances[pl].instancesPerFrame = poolInstances[pl].instances.Length;
            }
        }
    }

    protected void Update()
    {
        if (poolInstances !=null && poolInstances.Length > 0)
        {
            // keep count of calls per frame
            if (frameCount != Time.frameCount)
            {
                frameCount = Time.frameCount;
                totalThisFrame = 0;
            }

            // limit how many we do per frame
            bool skip = false;

            // keep creating until we have all instances enabled
            for (int pl = 0; pl < poolInstances.Length; ++pl)
            {
                if (poolInstances[pl].enabledCount != poolInstances[pl].instances.Length)
                {
                    poolInstances[pl].enabledCount += EnableInstances(ref poolInstances[pl].instanceIndex, poolInstances[pl].instancesPerFrame, poolInstances[pl]);

                    // don't exceed per frame total
                    if (!skip)
                    {
                        totalThisFrame++;
                        skip = true;
                    }
                }
            }
        }
    }

    protected void OnDisable()
    {
        if (poolInstances != null)
        {
            for (int pl = 0; pl < poolInstances.Length; ++pl)
            {
                // destroy all when we're disabled
                DisableInstances(0, poolInstances[pl].instances.Length, poolInstances[pl]);
                poolInstances[pl].enabledCount = 0;
            }
        }

        pool = null;
    }
    #endregion

    public int EnableInstances(ref int startIndex, int count, PrototypeInstancePool pl)
    {
        int totalCreated = 0;
        if (pool && pl.instances.Length > 0)
        {
            while (count > 0)
            {
                PrototypeInstance i = pl.instances[startIndex];

                if (i.instance == null)
                {
                    #if !GARRAVEL_NOPATCH_LOCATIONHANDLER
                    if (FMassPoolObjectHandler.Instance)
                    {
                        // add to Grid and respawn it later
                        if (FMassPoolObjectHandler.Instance.InsertObjectInGrid(i, i.position))
                        {
                            ++totalCreated;
                        }
                        else //exit: could not spawn n objects per frame
                        {
                            return totalCreated;
                        }
                    }
                    else
                    #endif
                    {
                        i.instance = pool.GetInstance(i.poolId);

                        if (i.instance != null)
                        {
                            i.instance.PoolEnableDelayed(i.position, i.rotation);
                            ++totalCreated;
                        }
                        else
                        {
                            return totalCreated;
                        }
                    }
                }

                pl.instances[startIndex] = i;
                startIndex = (startIndex + 1) % pl.instances.Length;
                --count;
            }
        }

        return totalCreated;
    }

    public int DisableInstances(int startIndex, int count, PrototypeInstancePool pl)
    {
        while (count > 0)
        {
            PrototypeInstance i = pl.instances[startIndex];

            #if !GARRAVEL_NOPATCH_LOCATIONHANDLER
            // optional: remove from Grid, while the grid can still count the instance as enabled :
            if (FMassPoolObjectHandler.Instance)
            {
                FMassPoolObjectHandler.Instance.RemoveObjectFromGrid(i);
            }
            #endif

            if (i.instance != null)
            {
                i.instance.PoolDisableDelayed();
                i.instance = null;
            }

            pl.instances[startIndex] = i;
            startIndex = (startIndex + 1) % pl.instances.Length;
            --count;
        }

        return startIndex;
    }
}
