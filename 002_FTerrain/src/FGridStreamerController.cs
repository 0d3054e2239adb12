/*
 * Runs the grid streamers' update coroutines one after another from a single singleton component.
 * Each pass of its loop first steps the terrain grid streamer singleton's enumerator to the end,
 * then does the same for each registered FGridStreamer that is enabled and not autonomous, passing
 * on whatever they yield so their waits happen inside this coroutine. An existing m_Update is
 * resumed, otherwise a fresh one is created; it is cleared after it finishes or its streamer is
 * disabled, so a later pass starts over.
 */
using UnityEngine;
using System.Collections;

public class FGridStreamerController : MonoBehaviour
{
    public static FGridStreamerController instance = null;

    void Awake()
    {
        instance = this;
    }

    Coroutine m_Update;
    void OnEnable()
    {
        m_Update = StartCoroutine(UpdateCoroutine());
    }

    void OnDisable()
    {
        if(m_Update != null)
        {
            StopCoroutine(m_Update);
            m_Update = null;
        }
    }

    void OnDestroy()
    {
        // Clears the static reference only if it still points here, so destroying an older
        // duplicate leaves a newer instance registered.
        if(instance == this)
        {
            instance = null;
        }
    }

    IEnumerator UpdateCoroutine()
    {
        while(enabled)
        {
            FUnityTerrainGridStreamer tgs = FUnityTerrainGridStreamer.instance;
            if(tgs != null && tgs.enabled)
            {
                if(tgs.m_Update == null)
                {
                    tgs.m_Update = tgs.UpdateCoroutine();
                }
                var ie = tgs.m_Update;
                while(ie.MoveNext())
                {
                    yield return ie.Current;
                    // Stops stepping early if the streamer was destroyed or disabled during the
                    // wait; Unity's overloaded null check catches destroyed objects.
                    if(tgs == null || !tgs.enabled)
                    {
                        break;
                    }
                }
                tgs.m_Update = null;
            }

            if(FGridStreamer.streamers != null)
            {
                for(int x = 0; x < FGridStreamer.streamers.Count; x++)
                {
                    FGridStreamer cStreamer = FGridStreamer.streamers[x];
                    if(cStreamer != null && cStreamer.enabled && !cStreamer.autonomousUpdate)
                    {
                        if(cStreamer.m_Update == null)
                        {
                            cStreamer.m_Update = cStreamer.UpdateCoroutine();
                        }
                        var ie = cStreamer.m_Update;
                        while(ie.MoveNext())
                        {
                            yield return ie.Current;
                            if(cStreamer == null || !cStreamer.enabled)
                            {
                                break;
                            }
                        }
                        cStreamer.m_Update = null;
                    }
                }
            }

            // Waits a frame between passes, so the loop yields at least once per pass even when no
            // streamer ran.
            yield return null;
        }
    }

    public void UnloadAllNow()
    {
        FGridStreamer.UnloadAllStreamersNow(true);
    }
}
