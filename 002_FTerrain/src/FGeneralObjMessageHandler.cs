/*
 * Holds an array of FGeneralObjMessage entries and fans each call out to them. Setup, SetTarget
 * and Communicate reach every non-null entry, or only the entry at one index in the overloads that
 * take an id. A null array or a null entry makes the call do nothing.
 */
using UnityEngine;

[System.Serializable]
public class FGeneralObjMessageHandler{

    public FGeneralObjMessage[] messages;
    int i;
    public void Setup()
    {
        if (messages != null)
        {
            for (i = 0; i < messages.Length; i++)
            {
                if (messages[i] != null)
                    messages[i].Setup();
            }
        }
    }
    /// <summary>
    /// The target is set before Setup, so each entry is already ready and skips its name lookup.
    /// With a null tgt, entries fall back to their own names.
    /// </summary>
    public void Setup(GameObject tgt)
    {
        if (tgt != null)
           this.SetTarget(tgt);
        
        this.Setup();
    }

    public void SetTarget(GameObject tgt){
        if (messages != null)
        {
            for (i = 0; i < messages.Length; i++)
            {
                if (messages[i] != null)
                    messages[i].SetTarget(tgt);
            }
        }
    }
    /// <summary>
    /// The id is only compared against the array length, so an id past the end is ignored.
    /// </summary>
    public void SetTarget(int id, GameObject tgt)
    {
        if (messages != null)
        {
            if (messages.Length > id)
            {
                if (messages[id] != null)
                    messages[id].SetTarget(tgt);
            }
        }
        
    }
    /// <summary>
    /// Each entry sends at once, whatever its commDelay.
    /// </summary>
    public void Communicate(GameObject vl)
    {
        if (messages != null)
        {
            for (i = 0; i < messages.Length; i++)
            {
                if (messages[i] != null)
                    messages[i].Communicate(vl);
            }
        }
    }

    /// <summary>
    /// Every entry receives the same value and then applies its own delay.
    /// </summary>
    public void Communicate(float vl)
    {
        if (messages != null)
        {
            for (i = 0; i < messages.Length; i++)
            {
                if (messages[i] != null)
                    messages[i].Communicate(vl);
            }
        }
    }

    public void Communicate()
    {
        if (messages != null)
        {
            for (i = 0; i < messages.Length; i++)
            {
                if (messages[i] != null)
                    messages[i].Communicate();
            }
        }
    }

    public void Communicate(int id)
    {
        if (messages != null)
        {
            if (messages.Length > id)
            {
                if(messages[id]!=null)
                    messages[id].Communicate();
            }
        }
    }

    public void Communicate(int id, float vl)
    {
        if (messages != null)
        {
            if (messages.Length > id)
            {
                if (messages[id] != null)
                    messages[id].Communicate(vl);
            }
        }
    }

    public void Communicate(int id, GameObject vl)
    {
        if (messages != null)
        {
            if (messages.Length > id)
            {
                if (messages[id] != null)
                    messages[id].Communicate(vl);
            }
        }
    }
}
