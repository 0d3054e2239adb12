// Stand-in for Daikon Forge dfGUI's dfControl: a GUI control in the transform tree that keeps its state and raises its events; draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

[Flags]
public enum dfAnchorStyle
{
    None = 0,
    Top = 0x01,
    Bottom = 0x02,
    Left = 0x04,
    Right = 0x08,
    All = 0x0F,
    CenterHorizontal = 0x40,
    CenterVertical = 0x80,
    Proportional = 0x100
}

public enum dfPivotPoint
{
    TopLeft,
    TopCenter,
    TopRight,
    MiddleLeft,
    MiddleCenter,
    MiddleRight,
    BottomLeft,
    BottomCenter,
    BottomRight
}

public class dfControl : MonoBehaviour
{
    [SerializeField] protected bool isVisible = true;
    [SerializeField] protected bool isEnabled = true;
    [SerializeField] protected bool isInteractive = true;
    [SerializeField] protected bool canFocus;
    [SerializeField] protected float opacity = 1f;
    [SerializeField] protected Color32 color = new Color32(255, 255, 255, 255);
    [SerializeField] protected Vector2 size;
    [SerializeField] protected Vector3 relativePosition;
    [SerializeField] protected dfPivotPoint pivot;
    [SerializeField] protected dfAnchorStyle anchor = dfAnchorStyle.Top | dfAnchorStyle.Left;
    [SerializeField] protected int zindex = -1;

    public event PropertyChangedEventHandler<bool> IsVisibleChanged;
    public event PropertyChangedEventHandler<Vector2> SizeChanged;
    public event MouseEventHandler Click;
    public event MouseEventHandler MouseDown;
    public event MouseEventHandler MouseUp;
    public event KeyPressHandler KeyDown;
    public event KeyPressHandler KeyUp;
    public event FocusEventHandler GotFocus;
    public event FocusEventHandler LostFocus;
    public event FocusEventHandler EnterFocus;
    public event FocusEventHandler LeaveFocus;
    public event ChildControlEventHandler ControlAdded;
    public event ChildControlEventHandler ControlRemoved;

    // ---- hierarchy ----
    public dfControl Parent
    {
        get
        {
            Transform p = transform != null ? transform.parent : null;
            return p != null ? p.GetComponent<dfControl>() : null;
        }
    }

    // The child controls (dfControls on the direct child transforms), in ZOrder.
    public IList<dfControl> Controls
    {
        get
        {
            List<dfControl> list = new List<dfControl>();
            foreach (Transform t in transform)
            {
                dfControl c = t.GetComponent<dfControl>();
                if (c != null)
                {
                    list.Add(c);
                }
            }
            return list.OrderBy(c => c.ZOrder).ToList();
        }
    }

    public dfGUIManager GUIManager
    {
        get
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                dfGUIManager m = t.GetComponent<dfGUIManager>();
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }
    }

    public void AddControl(dfControl child)
    {
        if (child == null || child == this)
        {
            return;
        }
        dfControl old = child.Parent;
        if (old == this)
        {
            return;
        }
        child.transform.parent = transform;
        if (old != null)
        {
            old.RaiseControlRemoved(child);
        }
        if (child.zindex < 0)
        {
            child.zindex = Controls.Where(c => c != child).Select(c => c.zindex).DefaultIfEmpty(-1).Max() + 1;
        }
        if (ControlAdded != null)
        {
            ControlAdded(this, child);
        }
        Signal("OnControlAdded", this, child);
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
        child.zindex = -1;
        AddControl(child);
        return child;
    }

    public dfControl AddPrefab(GameObject prefab)
    {
        return AddPrefab(prefab, true);
    }

    // performLayout: run this control's flow layout (if it has one) after adding.
    public dfControl AddPrefab(GameObject prefab, bool performLayout)
    {
        if (prefab == null || prefab.GetComponent<dfControl>() == null)
        {
            throw new InvalidCastException("The prefab has no dfControl");
        }
        GameObject go = (GameObject)Instantiate(prefab);
        go.name = prefab.name;
        go.layer = gameObject.layer;
        dfControl child = go.GetComponent<dfControl>();
        AddControl(child);
        if (performLayout)
        {
            PerformLayout();
        }
        return child;
    }

    public void RemoveControl(dfControl child)
    {
        if (child == null || child.Parent != this)
        {
            return;
        }
        child.transform.parent = null;
        RaiseControlRemoved(child);
    }

    void RaiseControlRemoved(dfControl child)
    {
        if (ControlRemoved != null)
        {
            ControlRemoved(this, child);
        }
        Signal("OnControlRemoved", this, child);
    }

    // ---- state ----
    // Visible when its own flag and every parent control's flag are set; independent of the GameObject's active state.
    public bool IsVisible
    {
        get
        {
            dfControl p = Parent;
            return isVisible && (p == null || p.IsVisible);
        }
        set
        {
            if (value == isVisible)
            {
                return;
            }
            List<dfControl> tree = GetComponentsInChildren<dfControl>(true).ToList();
            Dictionary<dfControl, bool> before = tree.ToDictionary(c => c, c => c.IsVisible);
            isVisible = value;
            if (!value && ContainsFocus)
            {
                dfGUIManager.SetFocus(null);
            }
            foreach (dfControl c in tree)
            {
                bool now = c.IsVisible;
                if (now != before[c])
                {
                    c.SignalChange("OnIsVisibleChanged", c.IsVisibleChanged, now);
                }
            }
        }
    }

    public void Show()
    {
        IsVisible = true;
    }

    public bool IsEnabled
    {
        get
        {
            dfControl p = Parent;
            return isEnabled && (p == null || p.IsEnabled);
        }
        // This stub raises no change event, whereas dfGUI's setter raises IsEnabledChanged when
        // the value changes.
        set
        {
            isEnabled = value;
            if (!value && ContainsFocus)
            {
                dfGUIManager.SetFocus(null);
            }
        }
    }

    public bool IsInteractive
    {
        get { return isInteractive; }
        set { isInteractive = value; }
    }

    public float Opacity
    {
        get { return opacity; }
        set { opacity = Mathf.Clamp01(value); }
    }

    public Color32 Color
    {
        get { return color; }
        set { color = value; }
    }

    public Vector2 Size
    {
        get { return size; }
        set
        {
            value = Vector2.Max(Vector2.zero, value);
            if (value == size)
            {
                return;
            }
            size = value;
            SignalChange("OnSizeChanged", SizeChanged, size);
        }
    }

    public float Width
    {
        get { return size.x; }
        set { Size = new Vector2(value, size.y); }
    }

    public float Height
    {
        get { return size.y; }
        set { Size = new Vector2(size.x, value); }
    }

    // Position of the top-left corner relative to the parent control, in GUI pixels (y down).
    public Vector3 RelativePosition
    {
        get { return relativePosition; }
        // This stub only stores the value, whereas dfGUI's setter also raises PositionChanged.
        set { relativePosition = value; }
    }

    public dfPivotPoint Pivot
    {
        get { return pivot; }
        set { pivot = value; }
    }

    public dfAnchorStyle Anchor
    {
        get { return anchor; }
        set { anchor = value; }
    }

    public int ZOrder
    {
        get { return zindex; }
        // This stub only stores the value, whereas dfGUI's setter also reorders the sibling
        // controls and raises ZOrderChanged.
        set { zindex = value; }
    }

    // Drawing and anchor layout are not computed; these keep the callers' flow.
    public void Invalidate()
    {
    }

    public void PerformLayout()
    {
        dfPanelFlowLayout flow = GetComponent<dfPanelFlowLayout>();
        if (flow != null)
        {
            flow.PerformLayout();
        }
    }

    // ---- focus ----
    public virtual bool CanFocus
    {
        get { return canFocus && IsInteractive; }
        set { canFocus = value; }
    }

    public bool HasFocus
    {
        get { return dfGUIManager.ActiveControl == this; }
    }

    public bool ContainsFocus
    {
        get
        {
            dfControl a = dfGUIManager.ActiveControl;
            return a != null && (a == this || a.transform.IsChildOf(transform));
        }
    }

    public void Focus()
    {
        if (!CanFocus || HasFocus || !IsEnabled || !IsVisible)
        {
            return;
        }
        dfGUIManager.SetFocus(this);
    }

    public void Unfocus()
    {
        if (ContainsFocus)
        {
            dfGUIManager.SetFocus(null);
        }
    }

    internal void RaiseFocusEvent(string name, dfFocusEventArgs args)
    {
        FocusEventHandler handler = name == "GotFocus" ? GotFocus : name == "LostFocus" ? LostFocus : name == "EnterFocus" ? EnterFocus : LeaveFocus;
        Signal("On" + name, this, args);
        if (handler != null)
        {
            handler(this, args);
        }
    }

    protected virtual void OnDisable()
    {
        if (ContainsFocus)
        {
            dfGUIManager.SetFocus(null);
        }
    }

    protected virtual void OnDestroy()
    {
        if (HasFocus)
        {
            dfGUIManager.SetFocus(null);
        }
    }

    // ---- user input, raised by the host or a test ----
    /// <summary>Test/host hook: true when a user could act on this control: active, component enabled, visible, enabled, interactive, and its GUI's dfInputManager (if any) enabled.</summary>
    public bool AcceptsUserInput
    {
        get
        {
            if (!isActiveAndEnabled || !IsVisible || !IsEnabled || !IsInteractive)
            {
                return false;
            }
            dfGUIManager m = GUIManager;
            dfInputManager input = m != null ? m.GetComponent<dfInputManager>() : null;
            return input == null || input.isActiveAndEnabled;
        }
    }

    /// <summary>Test/host hook: a press and release on this control followed by a click, as dfGUI's input manager delivers them; false if the control accepts no input.</summary>
    public bool DoClick()
    {
        if (!AcceptsUserInput)
        {
            return false;
        }
        DoMouseDown();
        DoMouseUp();
        if (!AcceptsUserInput)
        {
            return true;
        }
        Bubble("Click", new dfMouseEventArgs(this, dfMouseButtons.Left, 1, Vector2.zero));
        ClickAction();
        return true;
    }

    /// <summary>Test/host hook: the left mouse button goes down on this control (focuses it if it can take focus).</summary>
    public bool DoMouseDown()
    {
        if (!AcceptsUserInput)
        {
            return false;
        }
        if (CanFocus && !HasFocus)
        {
            Focus();
        }
        Bubble("MouseDown", new dfMouseEventArgs(this, dfMouseButtons.Left, 0, Vector2.zero));
        return true;
    }

    /// <summary>Test/host hook: the left mouse button is released over this control.</summary>
    public bool DoMouseUp()
    {
        if (!isActiveAndEnabled)
        {
            return false;
        }
        Bubble("MouseUp", new dfMouseEventArgs(this, dfMouseButtons.Left, 0, Vector2.zero));
        return true;
    }

    // What the control itself does with a click or key (toggle a checkbox, open a dropdown, submit a textbox).
    protected virtual void ClickAction()
    {
    }

    // Raises the event on the control and then on each parent control, until a handler marks the args used.
    void Bubble(string name, dfControlEventArgs args)
    {
        for (dfControl c = this; c != null; c = c.Parent)
        {
            if (args.Used)
            {
                break;
            }
            c.Signal("On" + name, c, args);
            switch (name)
            {
                case "Click": if (c.Click != null) { c.Click(c, (dfMouseEventArgs)args); } break;
                case "MouseDown": if (c.MouseDown != null) { c.MouseDown(c, (dfMouseEventArgs)args); } break;
                case "MouseUp": if (c.MouseUp != null) { c.MouseUp(c, (dfMouseEventArgs)args); } break;
                case "KeyDown": if (c.KeyDown != null) { c.KeyDown(c, (dfKeyEventArgs)args); } break;
                case "KeyUp": if (c.KeyUp != null) { c.KeyUp(c, (dfKeyEventArgs)args); } break;
            }
        }
    }

    // ---- messages to the GameObject's scripts ----
    // A property change: first the scripts' On... message, then the event's handlers.
    protected void SignalChange<T>(string eventName, PropertyChangedEventHandler<T> handler, T value)
    {
        Signal(eventName, this, value);
        if (handler != null)
        {
            handler(this, value);
        }
    }

    static readonly Dictionary<(Type, string), MethodInfo[]> signalCache = new Dictionary<(Type, string), MethodInfo[]>();

    // Calls the method named eventName on each enabled MonoBehaviour of this GameObject (but this control): one taking these arguments, else one taking none. True if any was found.
    protected internal bool Signal(string eventName, params object[] args)
    {
        if (gameObject == null)
        {
            return false;
        }
        bool found = false;
        foreach (MonoBehaviour target in GetComponents<MonoBehaviour>())
        {
            if (target == this || target == null || !target.enabled)
            {
                continue;
            }
            MethodInfo method = FindSignalMethod(target.GetType(), eventName, args);
            if (method == null)
            {
                continue;
            }
            found = true;
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
        return found;
    }

    static MethodInfo FindSignalMethod(Type type, string name, object[] args)
    {
        MethodInfo[] methods;
        if (!signalCache.TryGetValue((type, name), out methods))
        {
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition()))
                    {
                        list.Add(m);
                    }
                }
            }
            methods = list.ToArray();
            signalCache[(type, name)] = methods;
        }
        MethodInfo none = null;
        foreach (MethodInfo m in methods)
        {
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 0)
            {
                none = none ?? m;
                continue;
            }
            if (ps.Length != args.Length)
            {
                continue;
            }
            bool fits = true;
            for (int i = 0; i < ps.Length && fits; i++)
            {
                Type pt = ps[i].ParameterType;
                fits = args[i] == null ? !pt.IsValueType : pt.IsInstanceOfType(args[i]);
            }
            if (fits)
            {
                return m;
            }
        }
        return none;
    }
}
