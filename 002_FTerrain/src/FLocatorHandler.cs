/*
 * FLocatorHandler holds FLocatorInfo, a serializable rule that recognises GameObjects by name,
 * layer and tag. It can retag matching objects, and it can spawn a prefab at a locator Transform
 * while keeping the spawned copies so they can be destroyed together. PostProcess acts only on
 * objects that Check accepts, while Instantiate does no filtering of its own. ClearInstantiated
 * undoes the spawning.
 */
using UnityEngine;
using System.Collections.Generic;
public class FLocatorHandler : MonoBehaviour
{

    [System.Serializable]
    public class FLocatorInfo
    {
        public bool disabled;

        public FLocatorInfoSearchType nameFilterMode;
        public string searchString;
        public string suffix; // the name must contain 'suffix'
        public bool checkLayer;
        public string layerName;
        public bool checkTag;
        public string tagName;


        public bool postprocess;
        public bool postProcessReTag;
        public string reTagName;

        public GameObject toInstantiate;
        public Transform customRoot;

        public Vector3 positionOffset = Vector3.zero;
        public Vector3 rotationOffset = Vector3.zero;

        public List<GameObject> instantiatedObj;

        
        /// <summary>
        /// Filters run in this order: disabled, layer, tag, suffix, then the name mode, and any
        /// failed test returns false. Example: with suffix "_loc", Contains mode and searchString
        /// "Tree", the name "Tree_01_loc" passes, while "Rock_loc" and "Tree_01" both fail.
        /// </summary>
        public bool Check(GameObject go)
        {
            if (disabled)
                return false;

            if (checkLayer)
            {
                if (go.layer != LayerMask.NameToLayer(layerName))
                    return false;

            }

            if (checkTag)
            {
                if (!go.CompareTag(tagName))
                    return false;
            }
            
            bool actionResult = false;
            if (!string.IsNullOrEmpty(suffix))
            {
                if (!go.name.Contains(suffix))
                {
                    
                    return false;
                    
                }
                
            }
            // In Equals mode the whole name must match searchString, so when a suffix is set,
            // searchString must itself contain that suffix to pass.
            switch (nameFilterMode)
            {
                case FLocatorInfoSearchType.Contains: if (go.name.Contains(searchString)) { actionResult = true;  } break;
                case FLocatorInfoSearchType.Equals: if (go.name == searchString) actionResult = true; break;
            }

            return actionResult;
                
        }


        public void PostProcess(GameObject go)
        {
            if (!postprocess)
                return;
             //if not recognized return
            if (!Check(go))
                return;


            if (postProcessReTag)
            {
                // Only the tag changes. Unity throws here if reTagName is not a tag defined in the
                // project.
                go.tag = reTagName;
            }
        }

        /// <summary>
        /// Clones toInstantiate at the locator's pose, parents the clone, then applies the offsets
        /// relative to it. A null locator or a null prefab does nothing. The list of clones is
        /// created on first use.
        /// </summary>
        public void Instantiate(Transform loc, Transform root=null)
        {
            if (loc == null)
                return;

            if (toInstantiate == null)
                return;

            if (instantiatedObj == null)
                instantiatedObj = new List<GameObject>();

            
             GameObject go = null;
             go = (GameObject)GameObject.Instantiate(toInstantiate);

            if (go == null)
            {
                Debug.LogError("FLocatorHandler  Instantitate MEGA FAIL on "+searchString);
                
                return;
            }
            go.transform.position = loc.position;
            go.transform.rotation = loc.rotation;
            //customRoot  higher priority, since no harm is directly given
            if (customRoot != null)
            {
                // Assigning transform.parent keeps the world pose, so parenting here does not move
                // the clone.
                go.transform.parent = customRoot;
            }
            else
            {
                if (root != null)
                    go.transform.parent = root;
            }
            // TransformPoint reads positionOffset in the clone's own local space, including its
            // rotation and any inherited scale. For example, offset (0,1,0) on an unscaled clone
            // rotated 90 degrees about z moves it one unit along world -x.
            go.transform.position = go.transform.TransformPoint(positionOffset);
            // The euler offsets are added to the local angles, which after parenting are relative
            // to the chosen root.
            go.transform.localEulerAngles += rotationOffset;

            instantiatedObj.Add(go);
        }

        /// <summary>
        /// DestroyImmediate also works outside play mode. The list is dropped afterwards and
        /// rebuilt by the next Instantiate.
        /// </summary>
        public void ClearInstantiated()
        {
            if (instantiatedObj != null)
            {
                for (int i = 0; i < instantiatedObj.Count; i++)
                {
                    if (instantiatedObj[i] != null)
                        Object.DestroyImmediate(instantiatedObj[i]);
                }
                
                instantiatedObj = null;
            }
        }
    }


    public enum FLocatorInfoSearchType
    {
        Contains,
        Equals
    }
}
