/*
 * Drops this object, or all of its descendants, along rayDirection onto the first collider in the
 * chosen layers, and can tilt each one to the surface normal. Place does the work once for each
 * call.
 */
using UnityEngine;
using System.Collections.Generic;
public class FDropObjectPlacer : MonoBehaviour
{

    public Vector3 rayDirection = new Vector3(0f, -1f, 0f);
    public bool placeChilds;
    public bool adaptToNormals;
    public Vector3 offsetPosition;
    public LayerMask layers;
    public void Place()
    {
        List<Transform> toWorkList = new List<Transform>();
        if(placeChilds)
        {
            Transform[] children = gameObject.GetComponentsInChildren<Transform>();
            for (int i = 0; i < children.Length;i++ )
            {
                // GetComponentsInChildren also returns this object's own Transform, so it is
                // removed here; otherwise moving the parent would also carry every child with it.
                if (children[i] != transform)
                    toWorkList.Add(children[i]);
            }
        }
        else
        {
            toWorkList.Add(transform);
        }

        if (toWorkList.Count > 0)
        {
            for (int i = 0; i < toWorkList.Count; i++)
            {
                RaycastHit rhit = new RaycastHit();
                Ray r = new Ray(toWorkList[i].position, rayDirection);
                // Rays reach 100000 units. An object with no hit keeps both its position and its
                // rotation.
                if (Physics.Raycast(r, out rhit, 100000f, layers))
                {
                    toWorkList[i].position = rhit.point + offsetPosition;
                    if (adaptToNormals)
                        toWorkList[i].rotation = Quaternion.FromToRotation(toWorkList[i].up,rhit.normal) *toWorkList[i].rotation;
                }
            }
        }
    }
}
