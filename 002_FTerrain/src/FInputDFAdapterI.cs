/*
 * Implements IInputAdapter for the GUI library. Key and mouse queries go straight to
 * UnityEngine.Input, while named buttons, axes and the wheel go through
 * MainController.inputController, so those follow the game's own input mapping.
 */
using UnityEngine;

public class FInputDFAdapterI : IInputAdapter
{

    public FInputDFAdapterI()
    {
    }

    #region IInputAdapter implementation
    public bool GetKeyDown(KeyCode key)
    {
        return Input.GetKeyDown(key);
    }

    public bool GetKeyUp(KeyCode key)
    {
        return Input.GetKeyUp(key);
    }

    public bool GetButtonDown(string axisName)
    {
        return MainController.inputController.GetButtonDown(axisName);
    }

    public bool GetButtonUp(string axisName)
    {
        return MainController.inputController.GetButtonUp(axisName);
    }

    public bool GetButton(string axisName)
    {
        return MainController.inputController.GetButton(axisName);
    }

    public float GetAxis(string axisName)
    {
        return MainController.inputController.GetAxis(axisName);
    }

    public float GetWheelScroll()
    {
        // Scroll reads as 0 while no input controller exists; the button and axis methods do not
        // make this check.
        if (!MainController.inputController)
            return 0f;

        return MainController.inputController.GetWheelScroll();
    }

    public Vector2 GetMousePosition()
    {
        return Input.mousePosition;
    }

    public bool GetMouseButton(int button)
    {
        return Input.GetMouseButton(button);
    }

    public bool GetMouseButtonDown(int button)
    {
        return Input.GetMouseButtonDown(button);
    }

    public bool GetMouseButtonUp(int button)
    {
        return Input.GetMouseButtonUp(button);
    }
    #endregion
}
