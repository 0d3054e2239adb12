/*
 * Shows the active stick control mode and animates a thumb on each of two stick pads from live
 * input values. CUpdate and SetControlMode copy the current mode and setup from an
 * FRCControlModeHandler, which is found in the scene on first need. UpdateSticksDisplay writes the
 * setup's input ids to the four axis labels. Update runs every frame while the panel is visible
 * and eases each thumb toward a position worked out from the input bound to that axis.
 */
using UnityEngine;

public class ControlMode_panel : FGUIGeneralSubPanel {
    /// <summary>
    /// Found lazily through FindFRCControlModeHandler when still unset; while it is missing, the
    /// panel keeps whatever mode and setup it last copied.
    /// </summary>
    public FRCControlModeHandler controlModeHandler;

    public dfLabel leftStick_hor;
    public dfLabel leftStick_ver;

    public dfLabel rightStick_hor;
    public dfLabel rightStick_ver;

    public FRCControlModeSetup actualControlModeSetup;
    public FRCControlMode actualControlMode;

    public dfButton[] controlModeButtons;

    public dfControl leftInputDisplay_thumb;
    public dfControl rightInputDisplay_thumb;

    public dfControl leftInputDisplayPanel;
    public dfControl rightInputDisplayPanel;

    public override void ShowPanel() {
        base.ShowPanel();
        CUpdate();
    }

    public override void CUpdate() {
        base.CUpdate();

        if (controlModeHandler == null) {
            bool fnd = FindFRCControlModeHandler();
            if (!fnd) {
                Debug.LogError("controlModeHandler == null");
            }
        }

        if (controlModeHandler != null) {
            actualControlMode = controlModeHandler.actualControlMode;
            actualControlModeSetup = controlModeHandler.actualControlModeSetup;
        }

        // The mode's integer value indexes the button array, so the buttons must be ordered like
        // FRCControlMode. DontRequireReceiver means no error is raised when nothing on the button
        // handles IMFocused.
        controlModeButtons[(int)actualControlMode].gameObject.SendMessage("IMFocused", SendMessageOptions.DontRequireReceiver);

        UpdateSticksDisplay();
    }

    public bool FindFRCControlModeHandler() {
        controlModeHandler = FindObjectOfType<FRCControlModeHandler>();
        return controlModeHandler != null;
    }

    /// <summary>
    /// The UI passes a 1-based float, so it is rounded and shifted down by one; for example 2.0
    /// rounds to 2 and selects enum value 1.
    /// </summary>
    public void SetControlMode(float vl) {

        int vli = Mathf.RoundToInt(vl);

        actualControlMode = (FRCControlMode)(vli - 1);

        GameController.SetControlMode(actualControlMode);

        // The handler is looked up only after GameController.SetControlMode has run, and the
        // labels are refreshed only when a handler exists.
        if (controlModeHandler == null) {
            bool fnd = FindFRCControlModeHandler();
            if (!fnd) {
                Debug.LogError("controlModeHandler == null");
            }
        }

        if (controlModeHandler != null) {
            actualControlModeSetup = controlModeHandler.actualControlModeSetup;
            UpdateSticksDisplay();
        }
    }

    public void UpdateSticksDisplay() {
        leftStick_hor.Text = actualControlModeSetup.leftStick.xInputId.ToString();
        leftStick_ver.Text = actualControlModeSetup.leftStick.yInputId.ToString();

        rightStick_hor.Text = actualControlModeSetup.rightStick.xInputId.ToString();
        rightStick_ver.Text = actualControlModeSetup.rightStick.yInputId.ToString();
    }

    public void Update() {

        // Both stick pads move only while the panel's control is visible and a setup has been
        // copied.
        if (actualControlModeSetup != null && control != null) {
            if (control.IsVisible) {

                // The thumbs' current positions are the starting point, so an axis bound to an
                // input none of the switches handle stays where it is.
                Vector3 rps = leftInputDisplay_thumb.RelativePosition;
                Vector3 rps2 = rightInputDisplay_thumb.RelativePosition;

                switch (actualControlModeSetup.leftStick.xInputId) {
                    case InputId.Yaw:
                        // A value of 0 centres the thumb, and positive values move it left. With a
                        // pad width of 100 and a thumb width of 20: value 0 gives 50 - 0 - 10 =
                        // 40, value 1 gives -10, and value -1 gives 90.
                        rps.x = (leftInputDisplayPanel.Width / 2) - (MainController.inputController.GetInput(InputId.Yaw).GetValue() * (leftInputDisplayPanel.Width / 2)) - leftInputDisplay_thumb.Width / 2;
                        break;

                    case InputId.Bank:
                        rps.x = (leftInputDisplayPanel.Width / 2) - (MainController.inputController.GetInput(InputId.Bank).GetValue() * (leftInputDisplayPanel.Width / 2)) - leftInputDisplay_thumb.Width / 2;
                        break;

                }

                switch (actualControlModeSetup.leftStick.yInputId) {
                    case InputId.Throttle:
                        // The vertical axis works the same way, so a positive value moves the
                        // thumb up. With a pad height of 100 and a thumb height of 20, value 1
                        // gives -10.
                        rps.y = (leftInputDisplayPanel.Height / 2) - (MainController.inputController.GetInput(InputId.Throttle).GetValue() * (leftInputDisplayPanel.Height / 2)) - leftInputDisplay_thumb.Height / 2;
                        break;

                    case InputId.Pitch:
                        rps.y = (leftInputDisplayPanel.Height / 2) - (MainController.inputController.GetInput(InputId.Pitch).GetValue() * (leftInputDisplayPanel.Height / 2)) - leftInputDisplay_thumb.Height / 2;
                        break;
                }

                // Each frame covers a share of the remaining distance equal to unscaledDeltaTime
                // times 20, about a third at 60 frames per second. Unscaled time keeps the thumb
                // moving even when Time.timeScale is zero.
                leftInputDisplay_thumb.RelativePosition = Vector3.Lerp(leftInputDisplay_thumb.RelativePosition, rps, Time.unscaledDeltaTime * 20f);

                switch (actualControlModeSetup.rightStick.xInputId)
                {
                    case InputId.Yaw:
                        rps2.x = (rightInputDisplayPanel.Width / 2) - (MainController.inputController.GetInput(InputId.Yaw).GetValue() * (rightInputDisplayPanel.Width / 2)) - rightInputDisplay_thumb.Width / 2;
                        break;

                    case InputId.Bank:
                        rps2.x = (rightInputDisplayPanel.Width / 2) - (MainController.inputController.GetInput(InputId.Bank).GetValue() * (rightInputDisplayPanel.Width / 2)) - rightInputDisplay_thumb.Width / 2;
                        break;

                }

                switch (actualControlModeSetup.rightStick.yInputId)
                {
                    case InputId.Throttle:
                        rps2.y = (rightInputDisplayPanel.Height / 2) - (MainController.inputController.GetInput(InputId.Throttle).GetValue() * (rightInputDisplayPanel.Height / 2)) - rightInputDisplay_thumb.Height / 2;
                        break;

                    case InputId.Pitch:
                        rps2.y = (rightInputDisplayPanel.Height / 2) - (MainController.inputController.GetInput(InputId.Pitch).GetValue() * (rightInputDisplayPanel.Height / 2)) - rightInputDisplay_thumb.Height / 2;
                        break;
                }

                // The right thumb is eased with the same factor as the left one, from positions
                // built by the same formula on the right pad's size.
                rightInputDisplay_thumb.RelativePosition = Vector3.Lerp(rightInputDisplay_thumb.RelativePosition, rps2, Time.unscaledDeltaTime * 20f);
            }
        }
    }

}
