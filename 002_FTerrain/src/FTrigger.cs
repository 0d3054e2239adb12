/*
 * Filters physics enter and exit events by a tag list and a layer mask, then reports the ones that
 * pass. Enter events go from the OnTrigger/OnCollision callbacks through CheckTag and CheckLayer
 * to Triggered. Triggered calls Communicate, which sends the configured messages and then fires
 * onTriggered. Exit events take the same checks to TriggeredExit and CommunicateExit. With a
 * netView, Triggered also requests Triggered_Network, which repeats the effects without a
 * triggerer object. When disableAfterTrigger is set, the trigger fires once and deactivates after
 * disableTime, and ResetTrigger or TriggerEnable re-arm it.
 */
using UnityEngine;
using System.Collections;

public class FTrigger : MonoBehaviour
{
    [Header("Trigger Setup")]
    public GameObject rootObject;
    /// <summary>
    /// Sent on every enter that passes the checks; sendTriggererObject decides whether the
    /// triggering object goes along.
    /// </summary>
    public FGeneralObjMessageHandler messages;
    public FGeneralObjMessageHandler onExitMessages;
    /// <summary>
    /// Has its target set to the triggering object before each local send.
    /// </summary>
    public FGeneralObjMessageHandler toTriggererMessages;
    /// <summary>
    /// When set, Start moves this object to the layer named by layerName, so that name must exist.
    /// </summary>
    public bool forceObjectLayer = false;

    [Header("Trigger Options")]
    public bool useCollisionEnter = false;
    /// <summary>
    /// Blocks both trigger enter and trigger exit, not just enter.
    /// </summary>
    public bool ignoreTriggerEnter = false;
    /// <summary>
    /// Uses the GameObject of the collider's attached Rigidbody, when there is one, for the tag and
    /// layer checks and as the reported triggerer.
    /// </summary>
    public bool useTriggererRootRigidbody = false;


    [Header("When Triggered")]
    public bool checkLayer;
    public LayerMask layerMask;
    public string[] tagsMask;
    public bool sendTriggererObject = false;
    /// <summary>
    /// Makes the trigger one-shot: while triggered is set, further enters and exits are ignored,
    /// and the object is deactivated disableTime seconds after firing.
    /// </summary>
    public bool disableAfterTrigger;
    public float disableTime;

    [Header("Runtime")]
    public bool triggered;

    public Transform thisTransform = null;

    /// <summary>
    /// Called after the messages on each local or network trigger.
    /// </summary>
    public System.Action onTriggered = null;

    public FNetView netView;
    public string layerName = string.Empty;

    public virtual void Start()
    {
        thisTransform = this.transform;

        // Each handler is set up once here, before Communicate or CommunicateExit use it.
        if (messages != null)
            messages.Setup();

        if (toTriggererMessages != null)
            toTriggererMessages.Setup();

        if (onExitMessages != null)
            onExitMessages.Setup();

        if (forceObjectLayer == true)
            thisTransform.gameObject.layer = LayerMask.NameToLayer(layerName);

        // Falls back to an FNetView on the same object; without one, triggering stays local.
        if (netView == null)
            netView = gameObject.GetComponent<FNetView>();
    }

    //resets the trigger
    public virtual void ResetTrigger()
    {
        triggered = false;
        // Cancels a pending disable scheduled by Triggered, so an earlier firing does not switch
        // off a re-armed trigger.
        CancelInvoke("TriggerDisable");
    }

    //used to Enable the trigger from another object
    public virtual void TriggerEnable()
    {
        if (rootObject)
            rootObject.SetActive(true);
        else
        {
            if (gameObject != null)
                gameObject.SetActive(true);
        }

        // Reactivating alone would leave triggered set, and a one-shot trigger would then ignore
        // every enter.
        ResetTrigger();
    }

    //used to disable the trigger from another object
    public virtual void TriggerDisable()
    {
        ObjectDisable();
    }

    /// <summary>
    /// Last collider and resolved triggerer object, kept in fields that subclasses can read. lColl
    /// is only set by OnTriggerEnter.
    /// </summary>
    protected Collider lColl;
    protected GameObject rObj;
    public virtual void OnTriggerEnter(Collider other)
    {
        if (ignoreTriggerEnter == true)
            return;

        lColl = other;
        rObj = other.gameObject;

        if (useTriggererRootRigidbody == true && other.attachedRigidbody != null)
            rObj = other.attachedRigidbody.gameObject;

        if (CheckTag(rObj) == true)
        {
            if (CheckLayer(rObj) == true)
                Triggered(rObj);
        }
    }

    /// <summary>
    /// Coroutine form of OnTriggerEnter with the same tag and layer checks but without the
    /// ignoreTriggerEnter guard. It completes without yielding a frame.
    /// </summary>
    public virtual IEnumerator OnTriggerEnter_co(Collider other)
    {
        rObj = other.gameObject;

        if (useTriggererRootRigidbody == true && other.attachedRigidbody != null)
            rObj = other.attachedRigidbody.gameObject;

        if (CheckTag(rObj) == true)
        {
            if (CheckLayer(rObj) == true)
                Triggered(rObj);
        }

        yield break;
    }

    public virtual void OnCollisionEnter(Collision other)
    {
        if (useCollisionEnter == false)
            return;

        rObj = other.collider.gameObject;

        if (useTriggererRootRigidbody == true && other.collider.attachedRigidbody != null)
            rObj = other.collider.attachedRigidbody.gameObject;

        if (CheckTag(rObj) == true)
        {
            if (CheckLayer(rObj) == true)
                Triggered(rObj);
        }
    }

    /// <summary>
    /// Same as OnCollisionEnter but without the useCollisionEnter guard.
    /// </summary>
    public virtual IEnumerator OnCollisionEnter_co(Collision other)
    {
        rObj = other.collider.gameObject;

        if (useTriggererRootRigidbody == true && other.collider.attachedRigidbody != null)
            rObj = other.collider.attachedRigidbody.gameObject;

        if (CheckTag(rObj) == true)
        {
            if (CheckLayer(rObj) == true)
                Triggered(rObj);
        }

        yield break;
    }

    public virtual void OnTriggerExit(Collider other)
    {
        if (ignoreTriggerEnter == true)
            return;

        rObj = other.gameObject;

        if (useTriggererRootRigidbody == true && other.attachedRigidbody != null)
            rObj = other.attachedRigidbody.gameObject;

        if (CheckTag(rObj) == true)
        {
            if (CheckLayer(rObj) == true)
                TriggeredExit(rObj);
        }
    }

    /// <summary>
    /// Same as OnTriggerExit but without the ignoreTriggerEnter guard.
    /// </summary>
    public virtual IEnumerator OnTriggerExit_co(Collider other)
    {
        rObj = other.gameObject;

        if (useTriggererRootRigidbody == true && other.attachedRigidbody != null)
            rObj = other.attachedRigidbody.gameObject;

        if (CheckTag(rObj) == true)
        {
            if (CheckLayer(rObj) == true)
                TriggeredExit(rObj);
        }

        yield break;
    }

    public virtual void OnCollisionExit(Collision other)
    {
        if (useCollisionEnter == false)
            return;

        rObj = other.collider.gameObject;

        if (useTriggererRootRigidbody == true && other.collider.attachedRigidbody != null)
            rObj = other.collider.attachedRigidbody.gameObject;

        if (CheckTag(rObj) == true)
        {
            if (CheckLayer(rObj) == true)
                TriggeredExit(rObj);
        }
    }

    public virtual IEnumerator OnCollisionExit_co(Collision other)
    {
        rObj = other.collider.gameObject;

        if (useTriggererRootRigidbody == true && other.collider.attachedRigidbody != null)
            rObj = other.collider.attachedRigidbody.gameObject;

        if (CheckTag(rObj) == true)
        {
            if (CheckLayer(rObj) == true)
                TriggeredExit(rObj);
        }

        yield break;
    }



    /// <summary>
    /// Target of the call that Triggered sends through netView. It marks the trigger fired, repeats
    /// the effects through Communicate_Network and schedules the same disable.
    /// </summary>
    public virtual void Triggered_Network()
    {
        triggered = true;

        Communicate_Network();

        if (disableAfterTrigger == true)
            Invoke("TriggerDisable", disableTime);
    }

    public virtual void Triggered(GameObject obj)
    {
        // Once a one-shot trigger has fired, further enters are dropped until ResetTrigger.
        if (disableAfterTrigger == true && triggered == true)
            return;

        // Asks netView to run Triggered_Network by name, then applies the effects locally.
        if (netView != null)
            netView.RPC("Triggered_Network");

        triggered = true;

        Communicate(obj);

        // Invoke calls TriggerDisable by name after disableTime seconds; ResetTrigger cancels it.
        if (disableAfterTrigger == true)
            Invoke("TriggerDisable", disableTime);
    }

    public virtual void TriggeredExit(GameObject obj)
    {
        // Exit messages are also dropped once a one-shot trigger has fired.
        if (disableAfterTrigger == true && triggered == true)
            return;

        CommunicateExit(obj);
    }

    public virtual bool CheckTag(GameObject obj)
    {
        // A missing or empty tag list lets every object pass; otherwise a single matching tag is
        // enough.
        if (tagsMask == null || tagsMask.Length == 0)
            return true;

        for (int i = 0; i < tagsMask.Length; i++)
        {
            if (obj.CompareTag(tagsMask[i]) == true)
                return true;
        }

        return false;
    }

    public virtual bool CheckLayer(GameObject obj)
    {
        // With checkLayer off, every layer passes.
        if (checkLayer == true)
            return FTools.IsInLayerMask(obj, layerMask);
        else
            return true;
    }

    public virtual void Communicate(GameObject obj)
    {
        if (messages != null)
        {
            if (sendTriggererObject == true)
                messages.Communicate(obj);
            else
                messages.Communicate();
        }

        if (toTriggererMessages != null)
        {
            // The target is replaced before each local send, so in this path it points at the
            // current triggerer.
            toTriggererMessages.SetTarget(obj);
            toTriggererMessages.Communicate();
        }
		
        if (onTriggered != null)
            onTriggered();
    }
    
    public virtual void Communicate_Network()
    {
        if (messages != null)
        {
            messages.Communicate();
        }

        if (toTriggererMessages != null)
        {
            // No SetTarget here, so the handler sends to whatever target it already holds.
            toTriggererMessages.Communicate();
        }
		
        if (onTriggered != null)
            onTriggered();
    }

    public virtual void CommunicateExit(GameObject obj)
    {
        if (onExitMessages != null)
        {
            if (sendTriggererObject == true)
                onExitMessages.Communicate(obj);
            else
                onExitMessages.Communicate();
        }
    }

    //disables the object
    public virtual void ObjectDisable()
    {
        if (rootObject)
            rootObject.SetActive(false);
        else
            gameObject.SetActive(false);
    }

    public virtual void OnDestroy()
    {
        lColl = null;
        rObj = null;

        // Clears the callback so no subscriber is invoked or referenced after destruction.
        onTriggered = null;
    }
}
