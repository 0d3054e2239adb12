/*
 * Base for one item in a status bar: it holds a dfControl and an on/off state. Subclasses override
 * the SimpleUpdate hooks to show text or numbers, and GetWidth reports the control's width for
 * layout.
 */
using UnityEngine;

public class FGUIStatusBarItem : MonoBehaviour {

    public string name;

    public FGUIStatusDisplayType type;

    //auto setup obj
    public dfControl control;

    public bool status;

    public virtual void Awake() {
        if (control == null) {
            // Falls back to a dfControl on the same object when none is assigned.
            control = GetComponent<dfControl>();
        }
    }

    public virtual void Toggle(bool st) {
        status = st;

        gameObject.SetActive(st);
    }

    /// <summary>
    /// Empty in the base; subclasses override these to display a value.
    /// </summary>
    public virtual void SimpleUpdate(string txt) {

    }

    public virtual void SimpleUpdate(float txt) {

    }

    public virtual float GetWidth() {

        if (control != null) {
            return control.Width;
        }

        // Items without a control count as zero width.
        return 0f;
    }
}
