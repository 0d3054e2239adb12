/*
 * Keeps one scene-wide handler for SLODGroup_v2 items. It tells the generic base handler how to
 * switch an item on or off, where the item sits and whether it is on.
 */
using System;
using UnityEngine;

public class FMassSLODHandler : FMassObjectHandler<SLODGroup_v2> {
    static bool m_Searched = false;
    static FMassSLODHandler m_Instance = null;

    /// <summary>
    /// Lazy lookup: the scene is searched only while no instance is registered and no search has
    /// been made. A missing handler therefore warns once, and later calls return null without
    /// searching again.
    /// </summary>
    public static FMassSLODHandler Instance {
        get {
            if (!m_Instance && !m_Searched) {
                m_Searched = true;

                m_Instance = FindObjectOfType<FMassSLODHandler>();

                if (m_Instance == null) {
                    Debug.LogWarning("FMassSLODHandler:Instance was requested, but was not found.");
                }
            }

            return m_Instance;
        }
    }

    protected override void Initialize() {
        base.Initialize();

        // A second handler destroys its own GameObject. A handler that Instance already found is
        // this one, so it stays.
        if (m_Instance == null) {
            m_Instance = this;
        } else if (m_Instance != this) {
            Debug.LogError("Useless Mass SLOD Object Handler in scene.", gameObject);
            Destroy(gameObject);
        }
    }

    protected override void Deinitialize() {
        // Clearing m_Searched lets a later Instance call search the scene again.
        if (m_Instance == this) {
            m_Instance = null;
            m_Searched = false;
        }

        base.Deinitialize();
    }

    protected override void DisableItem(SLODGroup_v2 item, int priority) {
        item.Deactivate();
    }

    protected override void EnableItem(SLODGroup_v2 item, int priority) {
        item.Activate();
    }

    protected override Vector3 GetItemPosition(SLODGroup_v2 item) { return item.center; }

    protected override bool IsItemEnabled(SLODGroup_v2 item) {
        return item.enabled;
    }
}
