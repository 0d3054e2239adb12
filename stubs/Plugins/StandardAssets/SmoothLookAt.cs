// Stand-in for Unity's Standard Assets SmoothLookAt script: turns its object towards the target each LateUpdate, smoothly by damping or at once.
using UnityEngine;

public class SmoothLookAt : MonoBehaviour
{
    public Transform target;
    public float damping = 6f;
    public bool smooth = true;

    void LateUpdate()
    {
        if (target == null)
        {
            return;
        }
        if (!smooth)
        {
            transform.LookAt(target);
            return;
        }
        Vector3 direction = target.position - transform.position;
        if (direction.sqrMagnitude > 0f)
        {
            Quaternion wanted = Quaternion.LookRotation(direction);
            transform.rotation = Quaternion.Slerp(transform.rotation, wanted, Time.deltaTime * damping);
        }
    }
}
