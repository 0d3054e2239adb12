// Stand-in for dfGUI's dfGUIManager (root of a GUI: screen size, scale, keyboard focus), dfInputManager, and the dfRenderData/dfGestureBase types the game's interfaces name; no rendering, no hit testing, no gestures.
using System;
using UnityEngine;

public class dfGUIManager : MonoBehaviour
{
    [SerializeField] protected dfAtlas atlas;
    [SerializeField] protected dfFontBase defaultFont;
    [SerializeField] protected float uiScale = 1f;
    [SerializeField] protected int fixedHeight = 600;
    [SerializeField] protected bool pixelPerfectMode;

    static dfControl activeControl;

    public dfAtlas DefaultAtlas { get { return atlas; } set { atlas = value; } }
    public dfFontBase DefaultFont { get { return defaultFont; } set { defaultFont = value; } }
    public float UIScale { get { return uiScale; } set { uiScale = Mathf.Max(0.0001f, value); } }

    // The GUI's size in its own pixels: the screen (pixel-perfect mode) or the screen's aspect at FixedHeight, divided by UIScale.
    public Vector2 GetScreenSize()
    {
        Vector2 screen = new Vector2(Screen.width, Screen.height);
        if (!pixelPerfectMode && screen.y > 0f)
        {
            screen = new Vector2(fixedHeight * screen.x / screen.y, fixedHeight);
        }
        return screen / uiScale;
    }

    // No layout is computed on screen, so no control is ever found under a point.
    public dfControl HitTest(Vector2 screenPosition)
    {
        return null;
    }

    public dfControl AddControl(Type controlType)
    {
        if (!typeof(dfControl).IsAssignableFrom(controlType))
        {
            throw new InvalidCastException(controlType + " is not a dfControl");
        }
        GameObject go = new GameObject(controlType.Name);
        go.layer = gameObject.layer;
        go.transform.parent = transform;
        dfControl child = (dfControl)go.AddComponent(controlType);
        int z = -1;
        foreach (Transform t in transform)
        {
            dfControl c = t.GetComponent<dfControl>();
            if (c != null && c != child)
            {
                z = Mathf.Max(z, c.ZOrder);
            }
        }
        child.ZOrder = z + 1;
        return child;
    }

    // ---- keyboard focus ----
    // The control that has the keyboard focus, or null.
    public static dfControl ActiveControl
    {
        get
        {
            if (activeControl == null)
            {
                activeControl = null;
            }
            return activeControl;
        }
    }

    // Moves the focus: LostFocus on the old control, LeaveFocus on it and each parent losing it, then GotFocus on the new one, EnterFocus on it and each parent gaining it.
    public static void SetFocus(dfControl control)
    {
        dfControl previous = ActiveControl;
        if (previous == control)
        {
            return;
        }
        activeControl = control;
        dfFocusEventArgs args = new dfFocusEventArgs(control, previous);
        if (previous != null)
        {
            previous.RaiseFocusEvent("LostFocus", args);
            for (dfControl c = previous; c != null; c = c.Parent)
            {
                if (control == null || (c != control && !control.transform.IsChildOf(c.transform)))
                {
                    c.RaiseFocusEvent("LeaveFocus", args);
                }
            }
        }
        if (control != null)
        {
            control.RaiseFocusEvent("GotFocus", args);
            for (dfControl c = control; c != null; c = c.Parent)
            {
                if (previous == null || (c != previous && !previous.transform.IsChildOf(c.transform)))
                {
                    c.RaiseFocusEvent("EnterFocus", args);
                }
            }
        }
    }
}

// Delivers no input itself (the host or a test raises it on the controls); a present but disabled dfInputManager blocks those user actions on its GUI.
public class dfInputManager : MonoBehaviour
{
}

public class dfRenderData
{
}

public class dfGestureBase : MonoBehaviour
{
}
