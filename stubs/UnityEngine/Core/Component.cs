// Stand-in for Unity's Component, Behaviour and MonoBehaviour (UnityEngine): lookups on the owner, enabled state, Invoke and coroutines run by the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject owner;

        internal void AttachTo(GameObject go)
        {
            owner = go;
            go.components.Add(this);
        }

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner != null ? owner.transform : null; }
        }

        public override string name
        {
            get { return owner != null ? owner.name : base.name; }
            set
            {
                if (owner != null)
                {
                    owner.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public bool active
        {
            get { return owner.active; }
            set { owner.active = value; }
        }

        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(string type) { return owner.GetComponent(type); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

        public void SendMessage(string methodName) { owner.SendMessage(methodName); }
        public void SendMessage(string methodName, SendMessageOptions options) { owner.SendMessage(methodName, options); }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            // Unity refuses to destroy a Transform on its own and logs an error; here the whole
            // GameObject is destroyed instead.
            if (this is Transform)
            {
                // A Transform goes only with its GameObject.
                owner.DestroyNow();
                return;
            }
            EngineLoop.ComponentDestroying(this, owner.activeInHierarchy);
            destroyed = true;
            owner.components.Remove(this);
        }

        // ---- legacy component accessors (Unity 4) ----
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                {
                    return;
                }
                enabledValue = value;
                if (gameObject != null && gameObject.activeInHierarchy && !destroyed)
                {
                    EngineLoop.BehaviourEnabledChanged(this, value);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledValue && gameObject != null && gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {

        public static void print(object message)
        {
            Debug.Log(message);
        }

        // ---- Invoke ----
        public void Invoke(string methodName, float time)
        {
            EngineLoop.AddInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineLoop.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            EngineLoop.CancelInvoke(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            EngineLoop.CancelInvoke(this, methodName);
        }

        public bool IsInvoking()
        {
            return EngineLoop.IsInvoking(this, null);
        }

        public bool IsInvoking(string methodName)
        {
            return EngineLoop.IsInvoking(this, methodName);
        }

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineLoop.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = EngineLoop.InvokeWithResult(this, methodName, value) as IEnumerator;
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            EngineLoop.StopCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            EngineLoop.StopCoroutine(this, routine);
        }

        public void StopCoroutine(string methodName)
        {
            EngineLoop.StopCoroutine(this, methodName);
        }

        public void StopAllCoroutines()
        {
            EngineLoop.StopAllCoroutines(this);
        }
    }
}
