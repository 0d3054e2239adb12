/*
 * Holds a list of per-aspect-ratio or per-device GUI placements and looks one up by id. Lookups
 * return the first matching entry. If nothing matches they fall back to the first entry, and they
 * return null only for a null or empty list. SetPositionForAspectRatio uses that fallback rule to
 * decide whether to update an entry or append a new one.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class FGUIPositionHandler {

    public List<FGUIDevicePosition> guiPositions;
    public bool disable;

    /// <summary>
    /// These three getters dereference the lookup result, so the list must hold at least one entry.
    /// </summary>
    public Vector3 GetPositionForAspectRatio(int aspectRatio, float zPosition) {
        return GetByAspectRatio(aspectRatio).GetPosition(zPosition);
    }

    public Rect GetRectForAspectRatio(int aspectRatio) {
        return GetByAspectRatio(aspectRatio).rect;
    }

    public Vector3 GetScaleForAspectRatio(int aspectRatio) {
        return GetByAspectRatio(aspectRatio).scale;
    }

    /// <summary>
    /// Null entries are skipped while searching, but the fallback guiPositions[0] is returned as is
    /// and can itself be null. A caller can only tell a real match from the fallback by comparing
    /// aspectRatioId.
    /// </summary>
    public FGUIDevicePosition GetByAspectRatio(int aspectRatio) {
        if (guiPositions != null && guiPositions.Count > 0) {
            for (int a = 0; a < guiPositions.Count; a++) {
                if (guiPositions[a] != null) {
                    if (guiPositions[a].aspectRatioId == aspectRatio) {
                        return guiPositions[a];
                    }
                }
            }

            return guiPositions[0];
        }

        return null;
    }

    /// <summary>
    /// Same search as GetByAspectRatio, but on deviceId, with the same fallback to the first entry.
    /// </summary>
    public FGUIDevicePosition GetByDevice(int device) {
        if (guiPositions != null && guiPositions.Count > 0) {
            for (int a = 0; a < guiPositions.Count; a++) {
                if (guiPositions[a] != null) {
                    if (guiPositions[a].deviceId == device) {
                        return guiPositions[a];
                    }
                }
            }

            return guiPositions[0];
        }

        return null;
    }

    public void AddSettingForAspectRatio(int aspectRatio) {
        // Appends without checking for an existing entry for this ratio, and expects the list to
        // exist already.
        guiPositions.Add(new FGUIDevicePosition(aspectRatio));
    }

    public void SetPositionForAspectRatio(int aspectRatio, Vector3 position) {
        if (guiPositions == null) {
            guiPositions = new List<FGUIDevicePosition>();
        }

        FGUIDevicePosition devPos = GetByAspectRatio(aspectRatio);
        // Example: entries with ids 1 and 2, asked for 3. The lookup falls back to id 1, the ids
        // differ, so a new entry for 3 is appended instead of overwriting id 1's position.
        if (devPos == null || devPos.aspectRatioId != aspectRatio) {
            //make new for this ratio since it's mismatched
            guiPositions.Add(new FGUIDevicePosition(aspectRatio, position));
        } else {
            devPos.position = position;
        }
    }
}
