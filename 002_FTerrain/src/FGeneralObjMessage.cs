/*
 * A serializable description of one action aimed at a target GameObject: an optional SendMessage
 * call, with or without a float, an optional SetActive change and an optional animation to play.
 * Setup or SetTarget resolves the target and sets ready. The Communicate overloads then send,
 * either at once through RealComm or, when commDelay is positive, after a wait run by
 * FMonoTools.FStartCoroutine.
 */
using UnityEngine;
using System.Collections;
[System.Serializable]
public class FGeneralObjMessage
{

    public  FGeneralObjMessageType messageType;
    public bool ready = false;
    public GameObject tgtObj;
    public float commDelay;
    public Animation tgtAnimation;
    public string animationName;
    public string tgtObj_name;
    public string message;
    public float commValue;
    public GameObject comObject;
    public FGeneralGOHandling targetGOAction;


    /// <summary>
    /// Runs only once, because later calls return as soon as ready is set. If no object was
    /// assigned, it is looked up by tgtObj_name with GameObject.Find, which only finds active
    /// objects. If nothing is found, ready stays false and Communicate sends nothing.
    /// </summary>
    public void Setup()
    {
        if (ready)
            return;
        //if tgt is not set look for it
        if (tgtObj == null)
        {
            tgtObj = GameObject.Find(tgtObj_name);
            Debug.Log("FMessage Setup looking for object " + tgtObj_name + " found = " + (tgtObj != null));


            //if we found him we are all set:)

        }
        if (tgtObj == null)
            return;
        ready = true;
        
    }

    public void FGUI()
    {

    }


    /// <summary>
    /// Sets ready without any name lookup. Passing null keeps the previous ready state.
    /// </summary>
    public void SetTarget(GameObject tgt)
    {
        tgtObj = tgt;
        if (tgtObj != null)
            ready = true;
        
    }

    /// <summary>
    /// Stores the value in commValue, where a Value-type message picks it up, then follows the
    /// normal delay rules.
    /// </summary>
    public void Communicate(float vl)
    {
        
        commValue = vl;
        
        this.Communicate();
    }
    /// <summary>
    /// Sends the GameObject at once under the message name, ignoring commDelay, messageType,
    /// targetGOAction and the animation.
    /// </summary>
    public void Communicate(GameObject vl)
    {
        
        if (!ready||tgtObj==null)
        {
            //not ready and without tgtObj were not sending, but log error
            Debug.Log("FGeneralObjMessage   ERROR !ready or !tgtObj");
            return;
        }
        tgtObj.SendMessage(message, vl, SendMessageOptions.DontRequireReceiver);
        


    }

    public void Communicate()
    {
        if (!ready || tgtObj == null)
            return;

        if (commDelay > 0f)
        {
            FMonoTools.FStartCoroutine( CommunicateCO());
           
            return;
        }

        this.RealComm();
    }

    /// <summary>
    /// Has no ready check of its own; Communicate checks before calling it. Steps run in this
    /// order: the message, then the activation change, then the animation.
    /// </summary>
    public void RealComm()
    {
        if (this.message != null && this.message.Length > 0)
        {
                switch (messageType)
                {
                    case FGeneralObjMessageType.Simple: tgtObj.SendMessage(message, SendMessageOptions.DontRequireReceiver);
                        break;
                    case FGeneralObjMessageType.Value: tgtObj.SendMessage(message, commValue, SendMessageOptions.DontRequireReceiver);
                        break;
                }

        }

        switch (targetGOAction)
        {
            case FGeneralGOHandling.None: break;
            case FGeneralGOHandling.Activate: tgtObj.SetActive(true); break;
            case FGeneralGOHandling.Disable: tgtObj.SetActive(false); break;
          
        }


        if (this.tgtAnimation != null && this.animationName != null && this.animationName.Length> 0)
            this.tgtAnimation.Play(this.animationName);
    }

    /// <summary>
    /// Waits on Time.time, which is scaled game time, so the delay stretches or pauses along with
    /// Time.timeScale.
    /// </summary>
    public IEnumerator CommunicateCO()
    {
        float endTime = Time.time + commDelay;
        
        while (endTime > Time.time)
        {
            yield return null;
        }
        RealComm();
           
        yield break;
    }


}
