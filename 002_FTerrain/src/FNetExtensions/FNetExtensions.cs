/*
 * Adds FNetView shortcuts to any Component or GameObject, so code that does not derive from
 * FNetBehaviour can check network flags, send RPCs and events, and register callbacks. Unlike
 * FNetBehaviour, each call does a fresh GetComponent lookup with no caching. Calls that need a
 * view return false when the object has none.
 */
using System;

using UnityEngine;

namespace FNetExtensions
{
    public static class FNetComponentExtensions
    {
        /// <summary>
        /// Passing true includes inactive children in the search.
        /// </summary>
        public static FNetView[] GetFrozenNetViewsInChildren(this Component compo)
        {
            return compo.GetComponentsInChildren<FNetView>(true);
        }

        public static FNetView GetFrozenNetView(this Component compo)
        {
            return compo.GetComponent<FNetView>();
        }

        /// <summary>
        /// The view is looked up on every call; a missing view reaches NetViewIsLocal as null.
        /// </summary>
        public static bool IsNetworkLocal(this Component compo)
        {
            return FNetView.NetViewIsLocal(compo.GetFrozenNetView());
        }

        public static bool BelongsToServer(this Component compo)
        {
            return FNetView.NetViewBelongsToServer(compo.GetFrozenNetView());
        }

        public static bool IsSceneBehaviour(this Component compo)
        {
            return FNetView.NetViewIsSceneView(compo.GetFrozenNetView());
        }

        /// <summary>
        /// Uses the FNetView.RPC overload without a cache mode, whereas FNetBehaviour.RPC always
        /// passes CacheMethod.Cache explicitly.
        /// </summary>
        public static bool RPC(this Component compo, string method, params object[] args)
        {
            FNetView fnetview = compo.GetFrozenNetView();
            if(fnetview != null)
                return fnetview.RPC(method, args);
            else
                return false;
        }

        /// <summary>
        /// No method group is passed, so the group is whatever FNetView.Event(method, args)
        /// chooses.
        /// </summary>
        public static bool Event(this Component compo, int method, params FNetPacket[] args)
        {
            FNetView fnetview = compo.GetFrozenNetView();
            if(fnetview != null)
                return fnetview.Event(method, args);
            else
                return false;
        }

        /// <summary>
        /// Callers must later pass the same delegate instance to DisableNetworkEvents to
        /// unsubscribe.
        /// </summary>
        public static bool EnableNetworkEvents(this Component compo, Action<FNetEvent> OnNetworkEventCallback)
        {
            FNetView fnetview = compo.GetFrozenNetView();
            if(fnetview != null)
            {
                fnetview.OnNetworkEvent += OnNetworkEventCallback;
                return true;
            }

            return false;
        }

        public static bool DisableNetworkEvents(this Component compo, Action<FNetEvent> OnNetworkEventCallback)
        {
            FNetView fnetview = compo.GetFrozenNetView();
            if(fnetview != null)
            {
                fnetview.OnNetworkEvent -= OnNetworkEventCallback;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Always registers under identifier 0, so a second call on the same view uses the same key
        /// as the first.
        /// </summary>
        public static bool EnableNetworkSerialization(this Component compo, FNetView.SerializationLengthDelegate serializedLength, FNetView.SerializationDelegate onSerialize, FNetView.SerializationDelegate onUnserialize)
        {
            FNetView fnetview = compo.GetFrozenNetView();
            if(fnetview != null)
            {
                fnetview.AddSerializationDelegate(serializedLength, onSerialize, onUnserialize, 0);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The three delegate parameters are not used; this always removes whatever is registered
        /// under identifier 0.
        /// </summary>
        public static bool DisableNetworkSerialization(this Component compo, FNetView.SerializationLengthDelegate serializedLength, FNetView.SerializationDelegate onSerialize, FNetView.SerializationDelegate onUnserialize)
        {
            FNetView fnetview = compo.GetFrozenNetView();
            if(fnetview != null)
            {
                fnetview.RemoveSerializationDelegate(0);
                return true;
            }

            return false;
        }
    }

    public static class FNetGameObjectExtensions
    {
        public static FNetView[] GetFrozenNetViewsInChildren(this GameObject gameObject)
        {
            return gameObject.GetComponentsInChildren<FNetView>(true);
        }

        /// <summary>
        /// Walks from the parent up to the scene root and keeps overwriting the result, so the
        /// topmost ancestor with an FNetView wins. For A(view) &gt; B(view) &gt; C, calling this on
        /// C returns A's view. The object's own FNetView is never considered, and a null gameObject
        /// returns null.
        /// </summary>
        public static FNetView GetRootFrozenNetView(this GameObject gameObject)
        {
            FNetView fnetview = null;
            if(gameObject != null)
            {
                Transform target = gameObject.transform.parent;
                while(target != null)
                {
                    FNetView found = target.GetComponent<FNetView>();
                    if(found != null)
                        fnetview = found;
                    target = target.parent;
                }
            }
            return fnetview;
        }

        public static FNetView GetFrozenNetView(this GameObject gameObject)
        {
            return gameObject.GetComponent<FNetView>();
        }

        public static bool IsNetworkLocal(this GameObject gameObject)
        {
            return FNetView.NetViewIsLocal(gameObject.GetFrozenNetView());
        }

        public static bool BelongsToServer(this GameObject gameObject)
        {
            return FNetView.NetViewBelongsToServer(gameObject.GetFrozenNetView());
        }

        /// <summary>
        /// Same check as the Component IsSceneBehaviour, under a GameObject-specific name.
        /// </summary>
        public static bool IsNetworkSceneObject(this GameObject gameObject)
        {
            return FNetView.NetViewIsSceneView(gameObject.GetFrozenNetView());
        }

        /// <summary>
        /// A GameObject with no FNetView returns false without sending anything.
        /// </summary>
        public static bool NetRPC(this GameObject gameObject, string method, params object[] args)
        {
            FNetView fnetview = gameObject.GetFrozenNetView();
            if(fnetview != null)
                return fnetview.RPC(method, args);
            else
                return false;
        }

        /// <summary>
        /// Sends through FNetView.Event(method, args), so the method group is chosen there.
        /// </summary>
        public static bool NetEvent(this GameObject gameObject, int method, params FNetPacket[] args)
        {
            FNetView fnetview = gameObject.GetFrozenNetView();
            if(fnetview != null)
                return fnetview.Event(method, args);
            else
                return false;
        }
    }
}
