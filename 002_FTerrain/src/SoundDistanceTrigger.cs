/*
 * Cycles through soundNodes in order. Each frame it measures the distance to the current node, and
 * once within distanceWanted it plays that node's sound on the emitter and moves on to the next,
 * wrapping to the first.
 */
using UnityEngine;

[RequireComponent(typeof(FGeneralSoundEmitter))]
public class SoundDistanceTrigger : MonoBehaviour
{

    public FGeneralSoundEmitter emitter;
    public SoundNode[] soundNodes;
    public float distanceWanted;

    private int act_node_n;
    /// <summary>
    /// Starts at 1000, so nothing fires before the first measurement unless distanceWanted is at
    /// least 1000; a node with a null transform reuses the last distance.
    /// </summary>
    private float act_distance = 1000f;

    // Use this for initialization
    void Start()
    {
        if (emitter == null)
        {
            emitter = GetComponent<FGeneralSoundEmitter>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(soundNodes[act_node_n].transform != null)
        act_distance = Vector3.Distance(this.gameObject.transform.position, soundNodes[act_node_n].transform.position);

        if (act_distance <= distanceWanted)
        {
            emitter.Play(soundNodes[act_node_n].soundToPlay);
            // Wraps with modulo: with three nodes, index 2 moves to 0. With a single node it fires
            // every frame while in range.
            act_node_n += 1;
            act_node_n %= soundNodes.Length;
        }
    }

}
