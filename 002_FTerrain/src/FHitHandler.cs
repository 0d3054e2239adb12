/*
 * Reparents a pooled hit effect, found by its UIID, under this object, and when this side owns the
 * net view repeats the call on remote copies through an RPC carrying the two id parts.
 */
using UnityEngine;

public class FHitHandler : MonoBehaviour 
{
    public FNetView netView;

	private void Reset()
    {
        if (netView == null)
        {
            netView = GetComponent<FNetView>();
        }
    }

    private void Awake()
    {
        if (netView == null)
        {
            netView = GetComponent<FNetView>();
        }
    }

    private void SetHitEffectParent(FPoolManager.UIID hitFxUIID)
    {
        FPoolableBehaviour poolBehaviour = FPoolManager.GetInstanceByUIID(hitFxUIID);
        if (poolBehaviour != null)
        {
            poolBehaviour.thisTransform.parent = this.transform;
            if (this.netView != null && this.netView.IsLocal)
            {
                this.netView.RPC("RPC_SetHitEffectParent", hitFxUIID.prototypeId, hitFxUIID.instanceId);
            }
        }
    }

    private void RPC_SetHitEffectParent(FNetRPC rpc)
    {
        FPoolManager.UIID hitFxUIID = FPoolManager.UIID.Invalid;
        // The id stays Invalid and nothing is reparented unless both arguments are read; on remote
        // copies IsLocal is false, so the RPC is not sent again.
        if (rpc.GetArg<int>(0, ref hitFxUIID.prototypeId) &&
            rpc.GetArg<int>(1, ref hitFxUIID.instanceId))
        {
            SetHitEffectParent(hitFxUIID);
        }
    }
}
