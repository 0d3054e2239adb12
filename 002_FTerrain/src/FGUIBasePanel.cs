/*
 * Base behaviour for dfControl panels: ShowPanel and HidePanel switch actualStatus and, together,
 * the control's visibility, controlledObjects, the inverse visibility of toDisableOnShow,
 * sub-panels, an optional black overlay and in and out tweens. Hiding is split: HidePanel plays
 * the out tween at once, and FinalHide runs after the tween's length to turn the control
 * invisible, and does nothing if the panel was shown again in the meantime. On Windows and macOS
 * platforms the panel collects its FGUIButton children so that NextJoyElement and PrevJoyElement
 * can move focus between them in a loop. Next and Prev hide this panel and show nextPanel or
 * prevPanel after timeBeforeOtherPanel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FGUIBasePanel : MonoBehaviour
{
    public dfTweenComponentBase inTween;
    public dfTweenComponentBase outTween;
    public dfPanelFlowLayout flowLayout;
    public List<dfControl> joyControlsList;
    public bool isVisible;
    public bool overrideDfIsVisible;
    public bool joystickSetup = true;
    public bool dfVisibleControl = true;
    public dfControl dfControl;
    public float deactivateTime;
    public bool blackOverlay;
    /// <summary>
    /// The real shown or hidden state; ShowPanel and HidePanel return early when it already
    /// matches, so repeated calls have no effect.
    /// </summary>
    public bool actualStatus;
    public bool disableGameObject;
    public FGUIBasePanel nextPanel;
    public FGUIBasePanel prevPanel;
    public float timeBeforeOtherPanel = 0.5f;
    public UnityEngine.GameObject[] controlledObjects;
    public List<dfControl> addedControls;
    public dfControl[] toDisableOnShow;
    public FGUIGeneralSubPanel[] subPanels;
    /// <summary>
    /// Index into joyControlsList of the focused control; -1 after JoystickSetup so the first step
    /// goes to one end of the list.
    /// </summary>
    public int actualJoyItemId;
    public FGeneralObjMessageHandler onShowMessages;
    private int whileChecker;
    protected GameObject thisGo;
    /// <summary>
    /// When true, HidePanel skips scheduling FinalHide; ShowPanel resets it to false.
    /// </summary>
    protected bool alreadyHiding;

    /// <summary>
    /// Does nothing without a dfControl. A Vector2.zero pos keeps the placement given by
    /// AddControl; any other value sets RelativePosition. The control is kept hidden while it is
    /// attached and made visible at the end.
    /// </summary>
    public void AddControl(dfControl cnt, bool cloneControl, Vector2 pos)
    {
        if (addedControls == null)
            addedControls = new List<dfControl>();

        if (dfControl != null)
        {
            if (cloneControl)
                cnt = ((GameObject)Instantiate(cnt.gameObject)).GetComponent<dfControl>();

            addedControls.Add(cnt);
            cnt.transform.position = dfControl.transform.position;

            cnt.IsVisible = false;

            dfControl.AddControl(cnt);

            if (pos != Vector2.zero)
            {
                cnt.RelativePosition = pos;
            }

            cnt.IsVisible = true;
        }
    }

    /// <summary>
    /// Destroys the game object of every non-null control added through AddControl.
    /// </summary>
    public void ClearAddedControls()
    {
        if (addedControls != null)
        {
            for (int i = 0; i < addedControls.Count; i++)
            {
                if (addedControls[i] != null)
                {
                    Destroy(addedControls[i].gameObject);
                }
            }

        }
    }

    public virtual void Awake()
    {
        thisGo = gameObject;
        dfControl = GetComponent<dfControl>();
    }

    //provvisorio
    public virtual void Start()
    {
        if (dfControl != null && !overrideDfIsVisible)
        {
            // Unless overrideDfIsVisible is set, the starting state follows the control's
            // visibility in the scene, so a control visible at load counts as already shown.
            actualStatus = dfControl.IsVisible;
        }
        if (isVisible)
        {
            HandleControlledObjects(true);
            UpdateSubPanels();
            if (joystickSetup)
            {
                if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor ||
                    Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXEditor ||
                    Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
                {
                    JoystickSetup();
                }
            }
        }
    }

    public virtual void ControlShown(bool st)
    {
    }

    public virtual void ControlHidden(bool st)
    { }

    public virtual void HandleControlledObjects(bool st)
    {
        if (controlledObjects != null)
        {
            for (int i = 0; i < controlledObjects.Length; i++)
            {
                if (controlledObjects[i] != null)
                {
                    controlledObjects[i].SetActive(st);
                }
            }
        }
    }

    public void Toggle()
    {
        if (actualStatus)
        {
            Toggle(false);
        }
        else
        {
            Toggle(true);
        }
    }

    public void Toggle(bool st)
    {
        if (st)
        {
            ShowPanel();
        }
        else
        {
            HidePanel();
        }
    }

    public virtual void ShowPanelDelayed(float tm)
    {
        Invoke("ShowPanel", tm);
    }

    public virtual void ShowPanel()
    {
        if (actualStatus)
            return;

        if (dfControl == null)
        {
            dfControl = gameObject.GetComponent<dfControl>();
        }
        alreadyHiding = false;
        actualStatus = true;
        // Hides every control in toDisableOnShow; HidePanel makes them visible again.
        HandleOthers(false);
        if (disableGameObject)
        {
            gameObject.SetActive(true);
            // Reactivates the object and cancels a pending Invoke of FinalOff, so a reshow during
            // a deactivation delay keeps the panel on.
            CancelInvoke("FinalOff");
        }
        if (dfVisibleControl)
            dfControl.IsVisible = true;
        HandleControlledObjects(true);
        if (blackOverlay)
        {
            GameController.sceneGUIController.ToggleBlackOverlay(true);
        }

        // Sub-panels are shown before CUpdate runs on them.
        ActivateSubPanels();

        UpdateSubPanels();

        if (joystickSetup)
        {
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor ||
                Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXEditor ||
                Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
            {
                JoystickSetup();
            }
        }

        isVisible = true;
        if (inTween != null)
            inTween.Play();

        if (onShowMessages != null)
            onShowMessages.Communicate();

    }

    public virtual void AutoLayout()
    {
        if (flowLayout != null)
            flowLayout.PerformLayout();
    }

    public virtual void JoystickSetup()
    {
        FGUIButton[] bts = gameObject.GetComponentsInChildren<FGUIButton>();
        joyControlsList = new List<dfControl>();
        dfControl cnt;
        for (int i = 0; i < bts.Length; i++)
        {
            cnt = bts[i].GetComponent<dfControl>();
            if (cnt != null)
            {
                joyControlsList.Add(cnt);
            }
        }
        // -1 makes the first NextJoyElement land on index 0 and the first PrevJoyElement on the
        // last index.
        actualJoyItemId = -1;
    }

    public virtual void NextJoyElement()
    {
        if (joyControlsList != null && joyControlsList.Count > 0)
        {
            actualJoyItemId++;
            if (actualJoyItemId >= joyControlsList.Count)
            {
                actualJoyItemId = 0;
            }
            whileChecker = 0;
            // Skips controls that are inactive or invisible, wrapping around; whileChecker stops
            // the search after one full pass, so a list with no focusable control cannot loop
            // forever. Example: three controls, index 2, next gives 3 which wraps to 0; if 0 is
            // hidden the loop moves on to 1.
            while (!DFControlCanFocus(joyControlsList[actualJoyItemId]))
            {
                whileChecker++;
                actualJoyItemId++;
                if (actualJoyItemId >= joyControlsList.Count)
                {
                    actualJoyItemId = 0;
                }
                if (whileChecker >= joyControlsList.Count)
                {
                    break;
                }
            }
            // Re-checked because the loop can also end on the cap with the index on an unfocusable
            // control.
            if (actualJoyItemId >= 0 && DFControlCanFocus(joyControlsList[actualJoyItemId]))
            {
                joyControlsList[actualJoyItemId].Focus();
                Debug.Log("Focused on: " + joyControlsList[actualJoyItemId].name);
            }
        }
    }

    public virtual void PrevJoyElement()
    {
        if (joyControlsList != null && joyControlsList.Count > 0)
        {
            actualJoyItemId--;
            if (actualJoyItemId < 0)
            {
                actualJoyItemId = joyControlsList.Count - 1;
            }
            whileChecker = 0;
            // Same search as NextJoyElement, moving backwards and wrapping from 0 to the last
            // index.
            while (!DFControlCanFocus(joyControlsList[actualJoyItemId]))
            {
                whileChecker++;
                actualJoyItemId--;
                if (actualJoyItemId < 0)
                {
                    actualJoyItemId = joyControlsList.Count - 1;
                }
                if (whileChecker >= joyControlsList.Count)
                {
                    break;
                }
            }
            if (actualJoyItemId >= 0 && DFControlCanFocus(joyControlsList[actualJoyItemId]))
            {
                joyControlsList[actualJoyItemId].Focus();
                Debug.Log("Focused on: " + joyControlsList[actualJoyItemId].name);
            }
        }
    }

    /// <summary>
    /// Focusable only when the control's own GameObject is active and the dfControl is visible.
    /// </summary>
    public bool DFControlCanFocus(dfControl cnt)
    {
        if (cnt.gameObject.activeSelf && cnt.IsVisible)
        {
            return true;
        }
        return false;
    }

    public virtual void HidePanel(bool customPref)
	{
		if(customPref)
			HidePanel();
		else HidePanel();
	}
	
    public virtual void HidePanel()
    {
        if (!actualStatus)
            return;

        if (outTween != null)
            outTween.Play();

        // actualStatus turns false before FinalHide is scheduled; FinalHide checks it so that a
        // ShowPanel during the out tween cancels the final hide.
        actualStatus = false;
        HandleOthers(true);
        HandleControlledObjects(false);
        if (disableGameObject)
        {
            // Deactivation runs separately after deactivateTime, through FMonoTools.FInvoke.
            FMonoTools.FInvoke(FinalOff, deactivateTime);
        }
        if (blackOverlay)
        {
            GameController.sceneGUIController.ToggleBlackOverlay(false);
        }
        if (!alreadyHiding)
        {
            if (outTween != null)
                FMonoTools.FInvoke(FinalHide, outTween.Length);
            else
                FinalHide();
        }
    }

    public virtual void FinalHide()
    {
        if (actualStatus)
        {
            return;
        }
        // If the cached GameObject reference is gone, the component is destroyed instead of
        // touching the control.
        if (thisGo == null)
        {
            Destroy(this);
            return;
        }
        isVisible = false;
        DeActivateSubPanels();
        if (dfVisibleControl && dfControl)
            dfControl.IsVisible = false;
    }

    /// <summary>
    /// st is the visibility given to every entry in toDisableOnShow: false on show, true on hide.
    /// </summary>
    public void HandleOthers(bool st)
    {
        if (toDisableOnShow != null)
        {
            for (int i = 0; i < toDisableOnShow.Length; i++)
            {
                toDisableOnShow[i].IsVisible = st;
            }
        }
    }

    public virtual void UpdateSubPanels()
    {
        if (subPanels != null && subPanels.Length > 0)
        {
            for (int i = 0; i < subPanels.Length; i++)
            {
                subPanels[i].CUpdate();
            }
        }
    }

    public virtual void ActivateSubPanels()
    {
        if (subPanels != null && subPanels.Length > 0)
        {
            for (int i = 0; i < subPanels.Length; i++)
            {
                if (subPanels[i] != null)
                    subPanels[i].ShowSubPanel();
                else
                    Debug.LogError(""+gameObject.name+" ActivateSubPanels Error "+i+" is null");
            }
        }
    }

    public virtual void DeActivateSubPanels()
    {
        if (subPanels != null && subPanels.Length > 0)
        {
            for (int i = 0; i < subPanels.Length; i++)
            {
                subPanels[i].HideSubPanel();
            }
        }
    }

    public virtual void FinalOff()
    {
        gameObject.SetActive(false);
    }

    public virtual void Next()
    {
        // The other panel is scheduled first and this one is hidden at once; timeBeforeOtherPanel
        // leaves time for the hide.
        Invoke("ShowNextPanel", timeBeforeOtherPanel);
        HidePanel();
    }

    public virtual void Prev()
    {
        Invoke("ShowPrevPanel", timeBeforeOtherPanel);
        HidePanel();
    }

    public void ShowNextPanel()
    {
        if (nextPanel != null)
        {
            nextPanel.ShowPanel();
        }
    }

    public void ShowPrevPanel()
    {
        Debug.Log("FGUIBasePanel ShowPrevPanel", this);
        if (prevPanel != null)
        {
            prevPanel.ShowPanel();
        }
    }
}
