using System.Collections;
using UnityEngine;

public class SLODGroupsLoader : MonoBehaviour {

    public SLODGroup_v2[] LodGroups;

    #region Activate SLODs


    public IEnumerator ActivateSLODs()
    {
        for (int x = 0; x < LodGroups.Length; x++)
        {
            var slod = LodGroups[x];

            // Need to check for null in case i didn't finish placing all SLODS
            if (!slod)
            {
                continue;
            }

            // With a grid manager present, activation is left to the grid and no frame is yielded,
            // so all groups register in one frame; without it, each group activates on its own
            // frame.
            if (FMassSLODHandler.Instance)
            {
                FMassSLODHandler.Instance.InsertObjectInGrid(slod, 0);
            }
            else
            {
                slod.Activate();
                yield return null;
            }
        }
    }

    public IEnumerator DeactiveSLODs()
    {
        for (int x = 0; x < LodGroups.Length; x++)
        {
            var slod = LodGroups[x];

            // Need to check for null in case i didn't finish placing all SLODS
            if (!slod)
            {
                continue;
            }

            // Removal from the grid always precedes Deactivate, one group per frame either way.
            if (FMassSLODHandler.Instance)
            {
                FMassSLODHandler.Instance.RemoveObjectFromGrid(slod, 0);
            }

            slod.Deactivate();
            yield return null;
        }
    }


    #endregion

}
