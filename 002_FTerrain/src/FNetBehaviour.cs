/*
 * Gives any MonoBehaviour on a networked GameObject shortcuts to the FNetView on the same object.
 * The view is looked up once and cached, and the flags, RPC, event and serialization calls all go
 * through that cached reference. Every call that needs the view returns false when the object has
 * no FNetView, so callers can check the result instead of testing for null.
 */
using System;
using UnityEngine;

/// <summary>
/// A MonoBehaviour with some friendly methods to use FNet.
/// 
/// Automatically caches the FrozenNetView which can be accessed through frozenNetView variable.
/// </summary>
public class FNetBehaviour : MonoBehaviour {

    /// <summary>
    /// Filled on first access of frozenNetView and reused afterwards; subclasses read it directly
    /// only at their own risk of seeing null before that first access.
    /// </summary>
    protected FNetView m_FrozenNetView;
    /// <summary>
    /// Once set, it is never cleared, so an FNetView added to the object after a failed lookup is
    /// never picked up by this behaviour.
    /// </summary>
    protected bool frozenNetViewNotFound;

    /// <summary>
    /// Calls GetComponent at most until the first success or the first failure; after either, it
    /// returns the cached reference or null without searching again.
    /// </summary>
    public FNetView frozenNetView
    {
        get {
            if(!frozenNetViewNotFound)
            {
                if(m_FrozenNetView == null)
                {
                    m_FrozenNetView = gameObject.GetComponent<FNetView>();
                    if(m_FrozenNetView == null)
                    {
                        frozenNetViewNotFound = true;
                    }
                }
            }
            return m_FrozenNetView;
        }
    }

    /// <summary>
    /// A missing view is passed on as null, so the answer for an unnetworked object comes from
    /// FNetView.NetViewIsLocal's own handling of null.
    /// </summary>
    public bool IsNetworkLocal
    {
        get {
            return FNetView.NetViewIsLocal(frozenNetView);
        }
    }

    public bool BelongsToServer
    {
        get
        {
            return FNetView.NetViewBelongsToServer(frozenNetView);
        }
    }

    public bool IsSceneBehaviour
    {
        get
        {
            return FNetView.NetViewIsSceneView(frozenNetView);
        }
    }
    
    /// <summary>
    /// Calls without a cache mode always use FNetRPC.CacheMethod.Cache.
    /// </summary>
    public bool RPC(string method, params object[] args)
    {
        return RPC(method, FNetRPC.CacheMethod.Cache, args);
    }

    public bool RPC(string method, FNetRPC.CacheMethod cacheMethod, params object[] args)
    {
        if(frozenNetView != null)
            return frozenNetView.RPC(method, cacheMethod, args);
        else
            return false;
    }

    /// <summary>
    /// Events sent without a group go to FNetEvent.GlobalMethodGroup (255).
    /// </summary>
    public bool Event(int method, params FNetPacket[] args)
    {
        return Event(FNetEvent.GlobalMethodGroup, method, args);
    }

    public bool Event(byte methodGroup, int method, params FNetPacket[] args)
    {
        if(frozenNetView != null)
            return frozenNetView.Event(methodGroup, method, args);
        else
            return false;
    }

    /// <summary>
    /// The same delegate instance must later be passed to DisableNetworkEvents, or the view keeps a
    /// reference to this behaviour after it is disabled.
    /// </summary>
    protected bool EnableNetworkEvents(Action<FNetEvent> OnNetworkEventCallback)
    {
        if(frozenNetView != null)
        {
            frozenNetView.OnNetworkEvent += OnNetworkEventCallback;
            return true;
        }

        return false;
    }

    protected bool DisableNetworkEvents(Action<FNetEvent> OnNetworkEventCallback)
    {
        if(frozenNetView != null)
        {
            frozenNetView.OnNetworkEvent -= OnNetworkEventCallback;
            return true;
        }

        return false;
    }

    /// <summary>
    /// delegateIdentifier is the key DisableNetworkSerialization later uses to remove this set of
    /// delegates, so several sets on one view need distinct identifiers.
    /// </summary>
    protected bool EnableNetworkSerialization(FNetView.SerializationLengthDelegate serializedLength, FNetView.SerializationDelegate onSerialize, FNetView.SerializationDelegate onUnserialize, int delegateIdentifier = 0)
    {
        if(frozenNetView != null)
        {
            frozenNetView.AddSerializationDelegate(serializedLength, onSerialize, onUnserialize, delegateIdentifier);
            return true;
        }

        return false;
    }

    protected bool DisableNetworkSerialization(int delegateIdentifier = 0)
    {
        if(frozenNetView != null)
        {
            frozenNetView.RemoveSerializationDelegate(delegateIdentifier);
            return true;
        }

        return false;
    }

}
