/*
 * Turns each serialized PrototypeDifinition into an FPoolManager prototype plus a pool, then hands
 * out pooled instances by ObjType through the static GetInstanceOfType. The first component to run
 * Awake registers itself as the static instance and initializes its definitions, and each pool is
 * sized by poolSize times globalPttSetup.poolSizeMultiplier. A request finds the matching
 * definition, asks FPoolManager for an instance and adds addWhenEmpty more when the pool is empty.
 * OnDestroy clears the static reference, but only when it points at this component, and destroys
 * every definition's prototype and pool.
 */
using UnityEngine;
using System;

/// <summary>
/// inherit and define type check function
/// </summary>
public class FGenObjectPool : MonoBehaviour
{
    [Serializable]
    public class PrototypeDifinition
    {
        public ObjType type;
        public GameObject gameObject;
        public int poolSize;
        public int addWhenEmpty;
        public bool warnWhenEmpty;

        /// <summary>
        /// -1 marks "no prototype"; Init replaces it with the id FPoolManager returns, and Destroy
        /// sets it back.
        /// </summary>
        int pttId = -1;
        bool m_init = false;

        public void Init(PttSetup setup)
        {
            if (m_init != true)
            {
                switch (type)
                {
                    case ObjType.MeshRenderer: pttId = FPoolManager.CreatePrototype<Renderer, FPoolableBehaviour>(gameObject); break;
                    case ObjType.MeshCollider: pttId = FPoolManager.CreatePrototype<Collider, FPoolableBehaviour>(gameObject); break;
                    case ObjType.BoxCollider: pttId = FPoolManager.CreatePrototype<Collider, FPoolableBehaviour>(gameObject); break;
                    case ObjType.CapsuleCollider: pttId = FPoolManager.CreatePrototype<Collider, FPoolableBehaviour>(gameObject); break;
                    case ObjType.SphereCollider: pttId = FPoolManager.CreatePrototype<Collider, FPoolableBehaviour>(gameObject); break;
                    case ObjType.WheelCollider: pttId = FPoolManager.CreatePrototype<Collider, FPoolableBehaviour>(gameObject); break;
                    case ObjType.AudioSource: pttId = FPoolManager.CreatePrototype<AudioSource, FPoolableBehaviour>(gameObject); break;
                    // ObjType.None and any unlisted value end up here: the prototype is still
                    // created, without the component type arguments, and an error is logged.
                    default: pttId = FPoolManager.CreatePrototype(gameObject); Debug.LogError(string.Format("GenObjectPool: unknown prototype of type {0}", type)); break;
                }


                // A pool is only created for a valid prototype id, but m_init is set either way,
                // so a failed definition is never retried by later Init calls.
                if (pttId != -1)
                {
                    // For example, poolSize 10 with a poolSizeMultiplier of 1.5 rounds to a pool
                    // of 15.
                    int size = Mathf.RoundToInt(this.poolSize * setup.poolSizeMultiplier);
                    if (!FPoolManager.CreatePool(pttId, size))
                    {
                        Debug.LogError(string.Format("GenObjectPool: pool for prototype {0} of type {1} could not be created.", gameObject, type));
                    }
                }

                m_init = true;
            }
        }

        public FPoolableBehaviour GetInstance()
        {
            FPoolableBehaviour inst = null;

            if (m_init)
            {
                inst = FPoolManager.GetInstance(this.pttId);

                if (!inst)
                {
                    // When the pool is empty, CreatePool is called again for the same prototype id
                    // with addWhenEmpty as the size, and one more GetInstance is tried only if
                    // that succeeds.
                    if (addWhenEmpty > 0)
                    {
                        if (!FPoolManager.CreatePool(this.pttId, addWhenEmpty))
                        {
                            Debug.LogError(string.Format("GenObjectPool: pool for prototype {0} of type {1} could not be resized.", gameObject, type));
                        }
                        else
                        {
                            inst = FPoolManager.GetInstance(this.pttId);
                        }
                    }

                    // Clearing warnWhenEmpty means the empty-pool error is logged at most once per
                    // definition.
                    if (!inst && warnWhenEmpty)
                    {
                        warnWhenEmpty = false;
                        Debug.LogError(string.Format("GenObjectPool: pool for prototype {0} of type {1} is empty.", gameObject, type));
                    }
                }
            }

            return inst;
        }


        public void Destroy()
        {
            if (m_init)
            {
                // The id is passed by reference, but it is reset to -1 just below whatever
                // FPoolManager does with it.
                FPoolManager.DestroyPrototypeAndItsPool(ref this.pttId, true);
            }
            // in any case, invalidate pttId/inst
            this.pttId = -1;
            m_init = false;
        }
    }

    public enum ObjType
    {
        None,
        MeshRenderer,
        MeshCollider,
        BoxCollider,
        CapsuleCollider,
        SphereCollider,
        WheelCollider,
        AudioSource
    }

    #region Singleton
    static FGenObjectPool m_sInst = null;

    static FGenObjectPool sInst
    {
        get
        {
            // Looking the component up and calling its Awake covers requests made before Unity has
            // run Awake, since Awake is what initializes the prototypes and sets m_sInst.
            if (!m_sInst)
            {
                FGenObjectPool foundAny = GameObject.FindObjectOfType<FGenObjectPool>();

                if (foundAny)
                {
                    // If a different instance is already registered, this Awake does nothing and
                    // m_sInst stays as it was.
                    foundAny.Awake();
                }
            }

            return m_sInst;
        }
    }
    #endregion

    [Serializable]
    public struct PttSetup
    {
        public float poolSizeMultiplier;

        static public PttSetup Alloc()
        {
            return new PttSetup();
        }

        public PttSetup Init()
        {
            poolSizeMultiplier = 1f;
            return this;
        }
    }


    /// <summary>
    /// Alloc returns a zeroed struct, so Init is needed to start the multiplier at 1 instead of 0.
    /// </summary>
    public PttSetup globalPttSetup = PttSetup.Alloc().Init();
    public PrototypeDifinition[] prototypes;

    /// <summary>
    /// Caches the last matched definition so repeated requests for the same type skip the linear
    /// scan.
    /// </summary>
    PrototypeDifinition m_lastPtt = null;

    #region MonoBehaviour
    protected void Awake()
    {
        // Only the first component to run Awake initializes its prototypes; a second component's
        // definitions stay uninitialized, and their Destroy calls do nothing.
        if (!m_sInst)
        {
            Init();
            m_sInst = this;
        }
    }

    protected void OnDestroy()
    {
        if (m_sInst)
        {
            // Instance ids are compared so a component that is not the registered one leaves the
            // static reference alone.
            if (m_sInst.GetInstanceID() == this.GetInstanceID())
            {
                m_sInst = null;
            }
        }

        // Runs for every component, registered or not; Destroy is guarded by each definition's own
        // m_init flag.
        DestroyPrototypes();
    }
    #endregion

    void Init()
    {
        InitPrototypes();
    }

    void InitPrototypes()
    {
        if (prototypes != null)
        {
            for (int p = 0; p < prototypes.Length; ++p)
            {
                prototypes[p].Init(this.globalPttSetup);
            }
        }
    }

    void DestroyPrototypes()
    {
        if (prototypes != null)
        {
            for (int p = 0; p < prototypes.Length; ++p)
            {
                prototypes[p].Destroy();
            }
        }
    }

    public FPoolableBehaviour iGetInstanceOfType(FGenObjectPool.ObjType type)
    {
        // ObjType.None returns null with no error logged.
        if (type != ObjType.None)
        {
            if ((m_lastPtt != null) && (m_lastPtt.type == type))
            {
                return m_lastPtt.GetInstance();
            }

            for (int i = 0; i < prototypes.Length; ++i)
            {
                FGenObjectPool.PrototypeDifinition p = prototypes[i];

                // The first definition with a matching type wins, so duplicate types later in the
                // array are never used.
                if (p.type == type)
                {
                    m_lastPtt = p;
                    return p.GetInstance();
                }
            }

            Debug.LogError(string.Format("FGenObjectPool: type not found: {0}", type));
        }

        return null;
    }

    #region Creational methods
    public static FPoolableBehaviour GetInstanceOfType(FGenObjectPool.ObjType type)
    {
        // Reading sInst can trigger the lazy lookup and Awake; after that, m_sInst holds the same
        // reference.
        if (sInst)
        {
            return m_sInst.iGetInstanceOfType(type);
        }
        else
        {
            Debug.LogError("FGenObjectPool is not ready, yet.");
        }

        return null;
    }
    #endregion
}
