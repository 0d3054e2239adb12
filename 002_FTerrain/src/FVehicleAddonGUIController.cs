/*
 * Holds small GUI helpers. A serializable record keeps an atlas, sprite name and size. In a button
 * group, a press on any member resets every controlled button to its regular sprite and colour and
 * then gives the pressed one its focused look. A coin counter toggles its icon and label and shows
 * progress as "collected/total".
 */
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System;

[System.Serializable]
public class FVehicleAddonGUISettings
{
	public dfAtlas atlas;
	public string spriteName;
    public Vector2 size;
}

public class FGUIButtonGroupController : MonoBehaviour
{
    public FGUIButton_DF_group[] controlledButtons;

    /// <summary>
    /// Order matters: resetting all buttons first and then focusing the pressed one leaves only it
    /// focused, even though it is also in controlledButtons.
    /// </summary>
    public void LastPress(FGUIButton_DF_group last)
    {
        SetAllToNormalState();
        last.SetFocused();
    }

    public void SetAllToNormalState()
    {
        for (int i = 0; i < this.controlledButtons.Length; i++) 
        {
            this.controlledButtons[i].SetRegular();
        }
    }
}
public class FGUIButton_DF_group : FGUIButton
{
    public FGUIButtonGroupController group;

    public dfButton dfButton;
    public string regularSprite;
    public Color32 regularColor;
    public string focusedSprite;
    public Color32 focusedColor;

    public override void Awake()
    {
        base.Awake();
        // Falls back to a dfButton on the same GameObject when none was assigned in the inspector.
        if(this.dfButton == null)
        {
            this.dfButton = this.GetComponent<dfButton>();
        }
    }

    public override void Communicate()
    {
        // Runs the base press handling first, then reports to the group so this button takes the
        // focused style.
        base.Communicate();
        IMFocused();
    }

    public void IMFocused()
    {
        this.group.LastPress(this);
    }

    public void SetRegular()
    {
        this.dfButton.BackgroundSprite = this.regularSprite;
        this.dfButton.NormalBackgroundColor = this.regularColor;
    }

    public void SetFocused()
    {
        this.dfButton.BackgroundSprite = this.focusedSprite;
        this.dfButton.NormalBackgroundColor = this.focusedColor;
    }
}

public class FGUICoinsDisplay : MonoBehaviour
{
    public dfControl coinIcon;
    public dfLabel display;

    public void Setup(bool active)
    {
        // Toggles the whole GameObject and also sets the icon's and label's visibility to match.
        this.gameObject.SetActive(active);
        if(!active)
        {
            this.coinIcon.IsVisible = false;
            this.display.IsVisible = false;
        }
        else
        {
            this.coinIcon.IsVisible = true;
            this.display.IsVisible = true;
        }
    }

    public void UpdateValues(int collected, int total)
    {
        // Gives text such as "3/10" for collected 3 and total 10, because the leading string.Empty
        // makes + join the ints as text.
        this.display.Text = string.Empty + collected + "/" + total;
    }

    public void ResetVal(int total)
    {
        // Shows nothing collected yet, so a total of 10 gives "0/10".
        this.display.Text =  string.Empty + 0 + "/" + total;
    }
}
