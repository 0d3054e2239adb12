/*
 * Builds one FPoolManager prototype and pool for every usable FPoolPrototype entry and serves
 * instances by index into poolPrototypes. Pool sizes are each entry's count scaled by
 * instanceCountMultiplier. Instances can be parented under this transform and can be given a
 * kinematic Rigidbody. GetInstance creates the pools lazily on first use and grows an empty pool
 * by addWhenEmpty. OnDestroy sets a flag that blocks any later creation or lookup, then destroys
 * the pools.
 */
using System;
using UnityEngine;

/// <summary>
/// This component instantiates an array of FPoolPrototype prefabs.
/// A hierarchy of FPoolPrototypes is permitted as a FPoolPrototype can
/// reference another FPool and use it to pre-warm it: useful for particle FX
/// </summary>
public class FPool : MonoBehaviour
{
    /// <summary>
    /// Scales both the initial and the growth counts, rounded; for example, an instanceCount of 8
    /// with a multiplier of 1.5 gives 12 instances.
    /// </summary>
    public float instanceCountMultiplier = 1f;
	public bool parentInstances;

    public FPoolPrototype[] poolPrototypes;

    private Transform cachedTransform;

    [ReadOnlyFieldAttribute]
    public bool poolsCreated = false;

    /// <summary>
    /// Once set in OnDestroy, CreatePools and GetInstance both do nothing, so a late request cannot
    /// rebuild pools on an object being destroyed.
    /// </summary>
    private bool destroying = false;

    #region Creation/Destruction
    public void CreatePools()
    {
        if (!poolsCreated && !destroying)
        {
            // The flag is set before the loop, so a prototype that fails here is not retried by
            // later calls.
            poolsCreated = true;
            cachedTransform = transform;

            int instCount = poolPrototypes.Length;
            int prototypeId = 0;

            if (instCount > 0)
            {
                Debug.Log(this + ": creating " + instCount + " pool(s).");
                int i = 0;

                FPoolPrototype sp;
                while (i < instCount)
                {
                    sp = poolPrototypes[i];
                    // Null entries, entries without a prefab, disabled entries and entries with a
                    // zero instanceCount are skipped, and their prototypeId field is left as it
                    // is.
                    if (sp != null && sp.prototype != null && !sp.disabled)
                    {
                        if (sp.instanceCount > 0)
                        {
                            prototypeId = FPoolManager.CreatePrototype<Transform, FPoolableBehaviour>(sp.prototype);
                            // Stores the FPoolManager id on the entry; GetInstance and
                            // DestroyPools read it back from there.
                            sp.prototypeId = prototypeId;

                            if (prototypeId != -1)
                            {
                                int mul = Mathf.RoundToInt(sp.instanceCount * instanceCountMultiplier);
                                if (!FPoolManager.CreatePool(prototypeId, mul, parentInstances ? cachedTransform : null))
                                {
                                    Debug.LogError(this + ": could not create pool of " + mul + " " + sp.prototype);
                                }
                                else
                                {
                                    if (sp.addKinematicRigidbody == true)
                                    {
                                        // Applies AddBodyToPoolInstance to the pool's instances
                                        // after they are created.
                                        FPoolManager.IteratePool(prototypeId, AddBodyToPoolInstance);
                                    }
                                }
                            }
                        }
                    }
                    ++i;
                }
            }            
        }
    }

    /// <summary>
    /// Reuses an existing Rigidbody or adds one, then sets it kinematic with no gravity, discrete
    /// collision detection and no interpolation.
    /// </summary>
    void AddBodyToPoolInstance(FPoolableBehaviour inst)
    {
        if (inst)
        {
            Rigidbody body = inst.gameObject.GetComponent<Rigidbody>();

            if (!body)
            {
                body = inst.gameObject.AddComponent<Rigidbody>();
            }

            if (body)
            {
                // disable physics
                body.isKinematic = true;
                body.useGravity = false;
                body.collisionDetectionMode = CollisionDetectionMode.Discrete;
                body.interpolation = RigidbodyInterpolation.None;
            }
        }
    }

    public void DestroyPools()
    {
        if (poolsCreated)
        {
            poolsCreated = false;

			int instCount = poolPrototypes.Length;

			if (instCount > 0)
			{				
				Debug.Log(this + ": destroying " + instCount + " prototypes(s)/pool(s).");

				int i = 0;

				FPoolPrototype sp;
				while (i < instCount)
				{
					sp = poolPrototypes[i];
					// Uses the same filter as CreatePools, so only entries that got a prototype
					// are destroyed.
					if (sp != null && sp.prototype != null && !sp.disabled)
					{
                        if (sp.instanceCount > 0)
                        {
                            FPoolManager.DestroyPrototypeAndItsPool(ref sp.prototypeId, true);
                        }
					}
					++i;
				}
			}
        }
    }
    #endregion


    /// <summary>
    /// prototypeId is an index into poolPrototypes, not an FPoolManager id; the entry's stored
    /// prototypeId is used for the actual lookup.
    /// </summary>
    public FPoolableBehaviour GetInstance(int prototypeId, bool peekOnly = false)
    {
        if (destroying)
        {
            return null;
        }

        if (prototypeId < 0)
        {
            return null;
        }

        // CreatePools, if required:
        if (!poolsCreated)
        {
            CreatePools();
        }

        FPoolPrototype sp = poolPrototypes[prototypeId];

        // With peekOnly set, PeekInstance is used instead of GetInstance.
        FPoolableBehaviour result = (peekOnly) ? FPoolManager.PeekInstance(sp.prototypeId) : FPoolManager.GetInstance(sp.prototypeId);

        if (result == null && sp.addWhenEmpty > 0)
        {
            // For example, an addWhenEmpty of 4 with a multiplier of 1.5 adds 6 instances; the
            // retry below calls GetInstance even when peekOnly was requested.
            int mul = Mathf.RoundToInt(sp.addWhenEmpty * instanceCountMultiplier);
            if (!FPoolManager.CreatePool(sp.prototypeId, mul, parentInstances ? cachedTransform : null))
            {
                Debug.LogError(this + ": could not resize pool of " + mul + " " + sp.prototype);
            }
            else
            {
				if (sp.addKinematicRigidbody == true)
				{
					FPoolManager.IteratePool(sp.prototypeId, AddBodyToPoolInstance);
				}

                result = FPoolManager.GetInstance(sp.prototypeId);
            }
        }

        if (sp.warnWhenOutOfInstances && result == null)
        {
            // we don't want repeats, only one warning is enough
            sp.warnWhenOutOfInstances = false;

			Console.WriteLine(string.Format("Prototype '{0}' has not enough instances!", sp.prototype));
        }

        return result;
    }

    #region MonoBehaviour
    protected void OnDestroy()
    {
        // Set before DestroyPools so nothing can recreate pools during or after teardown.
        destroying = true;
        DestroyPools();
    }
    #endregion
}
