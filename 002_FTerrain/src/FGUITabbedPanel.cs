/*
 * Runs a panel with icon tabs, each tab opening its own sub-panel. FGUITabSubPanelInfo records
 * each icon's normal colors, turns the icon green and shows the panel when activated, and restores
 * the colors and hides the panel when disabled. FGUITabbedPanel captures those colors in Awake,
 * then activates one tab by id while disabling the rest, either when shown or on request.
 */
using UnityEngine;

[System.Serializable]
public class FGUITabSubPanelInfo {

    public string name;

    public int id;

    public FGUIBasePanel panel;

    public dfSprite icon_Sprite;
    /// <summary>
    /// Normal icon colors captured by RecordColors for Disable to restore. If MainSetup never ran,
    /// Disable sets the default Color (all zero).
    /// </summary>
    private Color spr_dc;
    private Color bt_dc;
    public dfButton icon_Button;

    public void MainSetup() {
        RecordColors();
    }

    public void RecordColors() {
        if (icon_Sprite != null) {
            spr_dc = icon_Sprite.Color;
        }

        if (icon_Button != null) {
            bt_dc = icon_Button.NormalBackgroundColor;
        }
    }

    public void Activate() {
        if (icon_Sprite != null) {
            icon_Sprite.Color = Color.green;
        }

        if (icon_Button != null) {
            icon_Button.NormalBackgroundColor = Color.green;
        }

        if (panel != null) {
            panel.ShowPanel();
        }
    }

    public void Disable() {
        if (icon_Sprite != null) {
            icon_Sprite.Color = spr_dc;
        }

        if (icon_Button != null) {
            icon_Button.NormalBackgroundColor = bt_dc;
        }

        if (panel != null) {
            panel.HidePanel();
        }
    }
}

public class FGUITabbedPanel : FGUIBasePanel {

    public FGUITabSubPanelInfo[] tabsSubpanels;

    public int defaultTab;
    private int actualTabId;

    public bool activateDefaultTabOnShow = true;
    public bool storeSelectionOnHide = true;

    /// <summary>
    /// Colors must be captured before any tab is turned green, otherwise green would be recorded as
    /// the normal color.
    /// </summary>
    public virtual void Awake() {
        base.Awake();

        if (tabsSubpanels != null) {
            for (int a = 0; a < tabsSubpanels.Length; a++) {
                if (tabsSubpanels[a] != null) {
                    tabsSubpanels[a].MainSetup();
                }
            }
        }
    }

    public void ShowPanel(int tabId) {
        base.ShowPanel();

        ActivateTabSubPanel(tabId);
    }

    /// <summary>
    /// With activateDefaultTabOnShow false this does nothing, not even base.ShowPanel; showing then
    /// needs ShowPanel(int).
    /// </summary>
    public override void ShowPanel() {
        if (activateDefaultTabOnShow) {
            ShowPanel(defaultTab);
        }
    }

    /// <summary>
    /// Accepts a float id, for example from a UI value event, rounding to the nearest int: 1.6
    /// selects tab 2.
    /// </summary>
    public void ActivateTabSubPanel(float fid) {
        int id = Mathf.RoundToInt(fid);
        ActivateTabSubPanel(id);
    }

    /// <summary>
    /// Every entry whose id matches is activated and all others are disabled. An id that matches
    /// nothing hides every tab. An empty array leaves actualTabId unchanged.
    /// </summary>
    public void ActivateTabSubPanel(int id) {

        for (int a = 0; a < tabsSubpanels.Length; a++) {

            actualTabId = id;

            if (tabsSubpanels[a].id == id) {
                //activate
                tabsSubpanels[a].Activate();
            } else {
                //hide
                tabsSubpanels[a].Disable();
            }
        }
    }

    public void DeactivateActualTab() {
        DeactivateTab(actualTabId);
    }

    public void DeactivateTab(int id) {
        // Indexes by array position, not by the entries' id field, so it targets the right tab
        // only when ids equal positions.
        if (id >= 0 && id < tabsSubpanels.Length) {
            tabsSubpanels[id].Disable();
        }
    }
}
