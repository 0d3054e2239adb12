// Stand-in for dfGUI's controls (dfLabel, dfButton, dfPanel, dfScrollPanel, dfTextbox, dfSlider, dfScrollbar, dfCheckbox, dfDropdown, dfListbox) and dfPanelFlowLayout: text, values, selection and their events; draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class dfLabel : dfControl
{
    [SerializeField] protected string text = "Label";
    [SerializeField] protected float textScale = 1f;
    [SerializeField] protected dfTextScaleMode textScaleMode;
    [SerializeField] protected TextAlignment textAlignment;
    [SerializeField] protected dfVerticalAlignment verticalAlignment;
    [SerializeField] protected string backgroundSprite = "";

    /// <summary>
    /// Setting Text raises no change event in this stub, while dfGUI's dfLabel has a TextChanged
    /// event that fires when the text changes.
    /// </summary>
    public string Text
    {
        get { return text; }
        set { text = value ?? ""; }
    }

    public float TextScale { get { return textScale; } set { textScale = Mathf.Max(0.1f, value); } }
    public dfTextScaleMode TextScaleMode { get { return textScaleMode; } set { textScaleMode = value; } }
    public TextAlignment TextAlignment { get { return textAlignment; } set { textAlignment = value; } }
    public dfVerticalAlignment VerticalAlignment { get { return verticalAlignment; } set { verticalAlignment = value; } }
    public string BackgroundSprite { get { return backgroundSprite; } set { backgroundSprite = value; } }
}

public class dfButton : dfControl
{
    [SerializeField] protected string text = "";
    [SerializeField] protected float textScale = 1f;
    [SerializeField] protected dfTextScaleMode textScaleMode;
    [SerializeField] protected TextAlignment textAlignment = TextAlignment.Center;
    [SerializeField] protected dfVerticalAlignment verticalAlignment = dfVerticalAlignment.Middle;
    [SerializeField] protected Color32 textColor = new Color32(255, 255, 255, 255);
    [SerializeField] protected Color32 focusTextColor = new Color32(255, 255, 255, 255);
    [SerializeField] protected Color32 pressedTextColor = new Color32(255, 255, 255, 255);
    [SerializeField] protected string backgroundSprite = "";
    [SerializeField] protected string pressedSprite = "";
    [SerializeField] protected Color32 normalColor = new Color32(255, 255, 255, 255);
    [SerializeField] protected Color32 hoverColor = new Color32(255, 255, 255, 255);
    [SerializeField] protected Color32 focusColor = new Color32(255, 255, 255, 255);
    [SerializeField] protected Color32 pressedColor = new Color32(255, 255, 255, 255);

    public override bool CanFocus
    {
        get { return IsEnabled && IsVisible || base.CanFocus; }
        set { base.CanFocus = value; }
    }

    public string Text { get { return text; } set { text = value ?? ""; } }
    public float TextScale { get { return textScale; } set { textScale = Mathf.Max(0.1f, value); } }
    public dfTextScaleMode TextScaleMode { get { return textScaleMode; } set { textScaleMode = value; } }
    public TextAlignment TextAlignment { get { return textAlignment; } set { textAlignment = value; } }
    public dfVerticalAlignment VerticalAlignment { get { return verticalAlignment; } set { verticalAlignment = value; } }
    public Color32 TextColor { get { return textColor; } set { textColor = value; } }
    public Color32 FocusTextColor { get { return focusTextColor; } set { focusTextColor = value; } }
    public Color32 PressedTextColor { get { return pressedTextColor; } set { pressedTextColor = value; } }
    public string BackgroundSprite { get { return backgroundSprite; } set { backgroundSprite = value; } }
    public string PressedSprite { get { return pressedSprite; } set { pressedSprite = value; } }
    public Color32 NormalBackgroundColor { get { return normalColor; } set { normalColor = value; } }
    public Color32 HoverBackgroundColor { get { return hoverColor; } set { hoverColor = value; } }
    public Color32 FocusBackgroundColor { get { return focusColor; } set { focusColor = value; } }
    public Color32 PressedBackgroundColor { get { return pressedColor; } set { pressedColor = value; } }
}

public class dfPanel : dfControl
{
    [SerializeField] protected string backgroundSprite = "";
    [SerializeField] protected Color32 backgroundColor = new Color32(255, 255, 255, 255);

    public string BackgroundSprite { get { return backgroundSprite; } set { backgroundSprite = value; } }
    public Color32 BackgroundColor { get { return backgroundColor; } set { backgroundColor = value; } }
}

public class dfScrollPanel : dfControl
{
    [SerializeField] protected Vector2 scrollPosition;

    public event PropertyChangedEventHandler<Vector2> ScrollPositionChanged;

    public Vector2 ScrollPosition
    {
        get { return scrollPosition; }
        set
        {
            value = Vector2.Max(Vector2.zero, value);
            if (value == scrollPosition)
            {
                return;
            }
            scrollPosition = value;
            SignalChange("OnScrollPositionChanged", ScrollPositionChanged, value);
        }
    }

    public void ScrollToTop()
    {
        ScrollPosition = new Vector2(scrollPosition.x, 0f);
    }

    // Scrolls so the lowest child control's bottom edge meets the panel's bottom edge.
    public void ScrollToBottom()
    {
        float bottom = Controls.Select(c => c.RelativePosition.y + c.Height).DefaultIfEmpty(0f).Max();
        ScrollPosition = new Vector2(scrollPosition.x, Mathf.Max(0f, bottom - Height));
    }
}

public class dfTextbox : dfControl
{
    [SerializeField] protected string text = "";

    public event PropertyChangedEventHandler<string> TextChanged;
    public event PropertyChangedEventHandler<string> TextSubmitted;

    public override bool CanFocus
    {
        get { return IsEnabled && IsVisible || base.CanFocus; }
        set { base.CanFocus = value; }
    }

    public string Text
    {
        get { return text; }
        set
        {
            value = value ?? "";
            if (value == text)
            {
                return;
            }
            text = value;
            SignalChange("OnTextChanged", TextChanged, text);
        }
    }

    /// <summary>Test/host hook: the user submits the text (Return in the box).</summary>
    public void DoSubmit()
    {
        SignalChange("OnTextSubmitted", TextSubmitted, text);
    }
}

public class dfSlider : dfControl
{
    [SerializeField] protected float rawValue = 10f;
    [SerializeField] protected float minValue;
    [SerializeField] protected float maxValue = 100f;
    [SerializeField] protected float stepSize = 1f;

    public event PropertyChangedEventHandler<float> ValueChanged;

    public override bool CanFocus
    {
        get { return IsEnabled && IsVisible || base.CanFocus; }
        set { base.CanFocus = value; }
    }

    public float MinValue
    {
        get { return minValue; }
        set
        {
            minValue = value;
            if (rawValue < value)
            {
                Value = value;
            }
        }
    }

    public float MaxValue
    {
        get { return maxValue; }
        set
        {
            maxValue = value;
            if (rawValue > value)
            {
                Value = value;
            }
        }
    }

    public float StepSize
    {
        get { return stepSize; }
        set
        {
            stepSize = Mathf.Max(0f, value);
            Value = rawValue;
        }
    }

    // Clamped to MinValue..MaxValue after snapping to a multiple of StepSize; ValueChanged fires when it changes.
    public float Value
    {
        get { return rawValue; }
        set
        {
            if (stepSize > 0f)
            {
                value = Mathf.Round(value / stepSize) * stepSize;
            }
            value = Mathf.Max(minValue, Mathf.Min(maxValue, value));
            if (Mathf.Approximately(value, rawValue))
            {
                return;
            }
            rawValue = value;
            SignalChange("OnValueChanged", ValueChanged, value);
        }
    }
}

public class dfScrollbar : dfControl
{
    [SerializeField] protected float rawValue = 1f;
    [SerializeField] protected float minValue;
    [SerializeField] protected float maxValue = 100f;
    [SerializeField] protected float scrollSize = 1f;

    public event PropertyChangedEventHandler<float> ValueChanged;

    public float MaxValue { get { return maxValue; } set { maxValue = value; Value = rawValue; } }
    public float ScrollSize { get { return scrollSize; } set { scrollSize = Mathf.Max(0f, value); Value = rawValue; } }

    // Clamped to MinValue..MaxValue - ScrollSize (the thumb stays inside the track).
    public float Value
    {
        get { return rawValue; }
        set
        {
            value = Mathf.Max(minValue, Mathf.Min(maxValue - scrollSize, value));
            if (Mathf.Approximately(value, rawValue))
            {
                return;
            }
            rawValue = value;
            SignalChange("OnValueChanged", ValueChanged, value);
        }
    }
}

public class dfCheckbox : dfControl
{
    [SerializeField] protected bool isChecked;

    public event PropertyChangedEventHandler<bool> CheckChanged;

    public override bool CanFocus
    {
        get { return IsEnabled && IsVisible || base.CanFocus; }
        set { base.CanFocus = value; }
    }

    public bool IsChecked
    {
        get { return isChecked; }
        set
        {
            if (value == isChecked)
            {
                return;
            }
            isChecked = value;
            SignalChange("OnCheckChanged", CheckChanged, value);
        }
    }

    /// <summary>
    /// Each click here flips the check, with no group handling; dfGUI's dfCheckbox can be given a
    /// group container, and then it acts as a radio button.
    /// </summary>
    protected override void ClickAction()
    {
        IsChecked = !IsChecked;
    }
}

// The item list and selection dfListbox and dfDropdown share.
public abstract class dfItemListControl : dfControl
{
    [SerializeField] protected string[] items = new string[0];
    [SerializeField] protected int selectedIndex = -1;

    public event PropertyChangedEventHandler<int> SelectedIndexChanged;

    public override bool CanFocus
    {
        get { return IsEnabled && IsVisible || base.CanFocus; }
        set { base.CanFocus = value; }
    }

    public virtual string[] Items
    {
        get { return items; }
        set { items = value ?? new string[0]; }
    }

    // Clamped to -1..Items.Length-1; SelectedIndexChanged fires when it changes.
    public int SelectedIndex
    {
        get { return selectedIndex; }
        set
        {
            value = Mathf.Min(items.Length - 1, Mathf.Max(-1, value));
            if (value == selectedIndex)
            {
                return;
            }
            selectedIndex = value;
            SignalChange("OnSelectedIndexChanged", SelectedIndexChanged, value);
        }
    }

    public string SelectedValue
    {
        get { return selectedIndex >= 0 && selectedIndex < items.Length ? items[selectedIndex] : null; }
        set { SelectedIndex = Array.IndexOf(items, value); }
    }
}

public class dfListbox : dfItemListControl
{
}

public class dfDropdown : dfItemListControl
{
    public delegate void PopupEventHandler(dfDropdown dropdown, dfListbox popup, ref bool overridden);

    dfListbox popup;

    public event PopupEventHandler DropdownOpen;
    public event PopupEventHandler DropdownClose;

    public override string[] Items
    {
        get { return items; }
        set
        {
            value = value ?? new string[0];
            if (value != items)
            {
                ClosePopup();
                items = value;
            }
        }
    }

    public void AddItem(string item)
    {
        items = items.Concat(new[] { item }).ToArray();
    }

    // Opens the popup list (a dfListbox under the GUI manager holding the items); picking in it selects here and closes it.
    public void OpenPopup()
    {
        if (popup != null || items.Length == 0)
        {
            return;
        }
        dfGUIManager manager = GUIManager;
        GameObject go = new GameObject(name + " Popup");
        go.transform.parent = manager != null ? manager.transform : transform;
        popup = go.AddComponent<dfListbox>();
        popup.Items = items;
        popup.SelectedIndex = selectedIndex;
        popup.Size = new Vector2(Width, Height * items.Length);
        popup.SelectedIndexChanged += PopupSelected;
        bool overridden = false;
        if (DropdownOpen != null)
        {
            DropdownOpen(this, popup, ref overridden);
        }
    }

    public void ClosePopup()
    {
        if (popup == null)
        {
            return;
        }
        dfListbox closing = popup;
        popup = null;
        closing.SelectedIndexChanged -= PopupSelected;
        bool overridden = false;
        if (DropdownClose != null)
        {
            DropdownClose(this, closing, ref overridden);
        }
        Destroy(closing.gameObject);
    }

    void PopupSelected(dfControl control, int index)
    {
        SelectedIndex = index;
        ClosePopup();
    }

    protected override void ClickAction()
    {
        if (popup != null)
        {
            ClosePopup();
        }
        else
        {
            OpenPopup();
        }
    }

    protected override void OnDisable()
    {
        ClosePopup();
        base.OnDisable();
    }
}

public class dfPanelFlowLayout : MonoBehaviour
{
    [SerializeField] protected dfControlOrientation flowDirection;
    [SerializeField] protected Vector2 itemSpacing;

    // Places the panel's visible child controls one after another in Direction, wrapping at the panel's edge.
    public void PerformLayout()
    {
        dfControl panel = GetComponent<dfControl>();
        if (panel == null)
        {
            return;
        }
        Vector2 size = panel.Size;
        // Placement starts at the panel's top-left corner with no border padding and never hides
        // clipped controls, unlike dfGUI's dfPanelFlowLayout, which has BorderPadding and
        // HideClippedControls settings.
        float x = 0f, y = 0f, line = 0f;
        foreach (dfControl c in panel.Controls)
        {
            if (!c.IsVisible || !c.gameObject.activeSelf)
            {
                continue;
            }
            if (flowDirection == dfControlOrientation.Horizontal)
            {
                if (x > 0f && x + c.Width > size.x)
                {
                    x = 0f;
                    y += line + itemSpacing.y;
                    line = 0f;
                }
                c.RelativePosition = new Vector3(x, y);
                x += c.Width + itemSpacing.x;
                line = Mathf.Max(line, c.Height);
            }
            else
            {
                if (y > 0f && y + c.Height > size.y)
                {
                    y = 0f;
                    x += line + itemSpacing.x;
                    line = 0f;
                }
                c.RelativePosition = new Vector3(x, y);
                y += c.Height + itemSpacing.y;
                line = Mathf.Max(line, c.Width);
            }
        }
    }

    void OnControlAdded(dfControl container, dfControl child)
    {
        PerformLayout();
    }

    void OnControlRemoved(dfControl container, dfControl child)
    {
        PerformLayout();
    }
}
