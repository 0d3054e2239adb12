/*
 * Attaches a camera target to a scene object as a component.
 */
using UnityEngine;

public class FCameraTargetMono: MonoBehaviour
{
    public FCameraTarget cameraTarget;
}
