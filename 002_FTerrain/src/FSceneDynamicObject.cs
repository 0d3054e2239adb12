/*
 * Snapshots the world position, rotation, local scale and parent of a list of transforms in Start.
 * It restores them whenever GameController raises onSceneReset. The eventsRegistered flag keeps
 * the handler subscribed at most once between Awake and OnDestroy. The four private arrays run
 * parallel to transformsToReset by index.
 */
using UnityEngine;
using System.Linq;
#pragma warning disable 1591

public class FSceneDynamicObject : MonoBehaviour
{
    public Transform[] transformsToReset;
    public bool thisTransformOnly = false;

	public FGeneralObjMessageHandler onResetMessages ;
	
    Transform[] parents;
    Vector3[] positions;
    Quaternion[] rotations;
    Vector3[] scales;

    bool eventsRegistered = false;

    public void GatherTransforms()
    {
        Transform[] trs = gameObject.GetComponentsInChildren<Transform>();
        var myList = trs.ToList();
        // GetComponentsInChildren already returns this object's own transform, so the root ends up
        // in the array twice.
        myList.Add(transform);
        transformsToReset = myList.ToArray();

    }

    void RegisterEvents()
    {
        if (eventsRegistered) return;

        eventsRegistered = true;
        GameController.onSceneReset += SceneReset;
    }

    void DeRegisterEvents()
    {
        if (!eventsRegistered) return;
        GameController.onSceneReset -= SceneReset;
        eventsRegistered = false;
    }

    public void Awake()
    {
        RegisterEvents();
    }

    public void OnDestroy()
    {
        DeRegisterEvents();
    }

    public virtual void Start()
    {
        RecordTransforms();
    }

    public virtual void RecordTransforms()
    {
        // thisTransformOnly replaces any assigned list with just this transform before recording.
        if (thisTransformOnly)
        {
            transformsToReset = new Transform[1];
            transformsToReset[0] = transform;
        }

        if (transformsToReset != null)
        {
            positions = new Vector3[transformsToReset.Length];
            scales = new Vector3[transformsToReset.Length];
            rotations = new Quaternion[transformsToReset.Length];
            parents = new Transform[transformsToReset.Length];

            // Null entries keep default values in their slots and are skipped again on reset. Call
            // this again after changing transformsToReset, since ResetTransforms indexes the
            // arrays by the same positions.
            for (int i = 0; i < transformsToReset.Length; i++)
            {
                if (transformsToReset[i] != null)
                {
                    positions[i] = transformsToReset[i].position;
                    rotations[i] = transformsToReset[i].rotation;
                    scales[i] = transformsToReset[i].localScale;
                    parents[i] = transformsToReset[i].parent;
                }
            }
        }
    }


    public virtual void ResetTransforms()
    {
        if (transformsToReset != null)
        {
            for (int i = 0; i < transformsToReset.Length; i++)
            {
				if(transformsToReset[i] != null) {
		                // World position and rotation are set first, then the recorded parent is
		                // restored.
		                transformsToReset[i].position = positions[i];
		                transformsToReset[i].rotation = rotations[i];
		                transformsToReset[i].localScale = scales[i];
		                transformsToReset[i].parent = parents[i];
				}
            }
        }
    }

    public virtual void SceneReset()
    {
		// onResetMessages must be assigned, and its messages go out before the transforms are
		// restored.
		onResetMessages.Communicate() ;
        ResetTransforms();
    }
}
