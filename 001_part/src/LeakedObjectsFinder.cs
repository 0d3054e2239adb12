/*
 * After each level load, waits findDelayInSeconds and then snapshots every loaded Unity object as
 * a row of instance ID, name and type. The first time, rows go to a file named per Unity version
 * and per level. On later runs that file is read back, and only rows not found in it verbatim are
 * written to a separate file whose name adds the current game time. Comparing the baseline with
 * those files shows objects that appeared or changed since it was taken.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using Object = UnityEngine.Object;

[System.Serializable]
public class LeakedObjectsFinder : MonoBehaviour
{
    public float findDelayInSeconds;

    public LeakedObjectsFinder() => findDelayInSeconds = 10f;

    public virtual void OnLevelWasLoaded()
    {
        Debug.Log("LeakedObjectsFinder.OnLevelWasLoaded(): Calling FindObjects in " + findDelayInSeconds + " second(s)");
        // Invoke finds FindObjects by this string, so renaming that method silently breaks the
        // delayed call.
        Invoke("FindObjects", findDelayInSeconds);
    }

    public virtual int sortByInstanceID(Object obj1, Object obj2) => obj1.GetInstanceID().CompareTo(obj2.GetInstanceID());

    public virtual int sortByName(Object obj1, Object obj2) => obj1.name.CompareTo(obj2.name);

    public virtual int sortByType(Object obj1, Object obj2) => obj1.GetType().GUID.CompareTo(obj2.GetType().GUID);

    public virtual int sortByHashCode(Object obj1, Object obj2) => obj1.GetHashCode().CompareTo(obj2.GetHashCode());

    public virtual void FindObjects()
    {
        string path = Application.persistentDataPath + "/Unity." + Application.unityVersion + "." + Application.loadedLevelName + ".Objects";
        string existingObjectsData = string.Empty;
        try
        {
            existingObjectsData = Encoding.UTF8.GetString(FrozenGeneralTools.ReadFile(path));
            // Reached only when the read succeeds: this run then writes to a new _DIFF file and
            // the baseline is kept. If ReadFile throws, path is unchanged and this run writes the
            // baseline.
            path += "_DIFF(" + Time.time + ")";
        }
        catch (System.Exception)
        {
            Debug.Log("LeakedObjectsFinder.FindObjects(): Running for the first time.");
        }

        string newOrChangedObjectsData = string.Empty;
        string objectData = string.Empty;

        // Get array of all Objects.
        List<Object> objs = new List<Object>(Resources.FindObjectsOfTypeAll(typeof(Object)));

        // Sort by InstanceID
        objs.Sort(sortByInstanceID);

        // Sorting by instance ID keeps rows in the same order from one file to the next.
        Debug.Log("LeakedObjectsFinder.FindObjects(): Saving " + objs.Count + " objects to: " + Application.persistentDataPath);

        // Loop through objects
        for (int i = 0; i < objs.Count; i++)
        {
            // Prevent NPE
            if (objs[i] != null)
            {
                // Store row data
                objectData = objs[i].GetInstanceID() + "\t\t\t|\t\t\t" + objs[i].name + "\t\t\t|\t\t\t" + objs[i].GetType() + "\n";

                // Check if entry already exists
                if(existingObjectsData.Length > 0)
                {
                    // A row counts as existing only on an exact text match, so an object whose
                    // name, type or instance ID differs is written as new.
                    if (existingObjectsData.IndexOf(objectData) >= 0)
                    {
                        continue;
                    }
                }

                // Store as new or changed
                newOrChangedObjectsData += objectData;
            }

            // Clear start of game array data
            objs[i] = null;
        }

        // Clear objs array
        objs.Clear();
        objs = null;

        // Store in file
        FrozenGeneralTools.WriteFile(Encoding.ASCII.GetBytes(newOrChangedObjectsData), path);

        // Clear rows string
        newOrChangedObjectsData = null;

        Debug.Log("LeakedObjectsFinder.FindObjects(): Saved objects list to: " + Application.persistentDataPath);
    }
}
