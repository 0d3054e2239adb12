using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// For mesh filters whose mesh name ends in regularObjSuffix, sets the MeshCollider to a matching
/// mesh from wMeshes.
/// </summary>
[System.Serializable]
public class CollReplacerTool : MonoBehaviour
{
    public Mesh[] wMeshes;
    public string regularObjSuffix;
    public string replaceMeshEndSuffix;

    public CollReplacerTool()
    {
        regularObjSuffix = "_C";
        replaceMeshEndSuffix = "_Coll";
    }

    public virtual void ReplaceColliders()
    {
        MeshFilter[] objs = (MeshFilter[])Object.FindObjectsOfType(typeof(MeshFilter));

        for(int i = 0; i < objs.Length; i++)
        {
            // get current mesh (the shared one: .mesh would hand back a copy named "... Instance")
            Mesh msh = objs[i].sharedMesh;
            // store object name
            string objName = objs[i].name;
            // check for regular objects (suffix _C)
            if(msh.name.EndsWith(regularObjSuffix))
            {
                // create an _Coll name for the mesh to replace this object's mesh collider
                objName.Replace(regularObjSuffix, string.Empty);
                // Looks up by the object's name, not the mesh name: object "Wall" with mesh
                // "Wall_C" picks "Wall_Coll".
                Mesh collMsh = LookForColl(objName);
                if(collMsh)
                {
                    // get a reference to the mesh collider (or add one if it doesn't exist)
                    MeshCollider collider = (MeshCollider)objs[i].gameObject.GetComponent(typeof(MeshCollider));
                    // If there is no collider, one is added so the replacement mesh has somewhere
                    // to go.
                    if(!collider)
                    {
                        collider = (MeshCollider)objs[i].gameObject.AddComponent(typeof(MeshCollider));
                    }
                    if(collider)
                        collider.mesh = collMsh; // do the magic
                }
            }
        }
    }

    public virtual Mesh LookForColl(string nm)
    {
        // With no mesh list assigned, nothing is replaced.
        if(wMeshes == null)
            return null;
        
        // Name matching uses Contains, so the first match in array order wins, for example
        // "BigWall_Coll" for "Wall".
        for(int i = 0; i < wMeshes.Length; i++)
            if(wMeshes[i].name.Contains(nm) && wMeshes[i].name.EndsWith(replaceMeshEndSuffix))
                return wMeshes[i];
        return null;
    }
}
