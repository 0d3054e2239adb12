// Stand-in for the TeamUtility InputManager's AxisConfiguration, InputConfiguration and InputType: named bindings (keys, joystick axis and response settings) grouped in named configurations, kept as the game sets them.
using System.Collections.Generic;
using UnityEngine;

namespace TeamUtility.IO
{
    public enum InputType
    {
        Button, DigitalAxis, AnalogAxis
    }

    public class AxisConfiguration
    {
        public string name = "";
        public InputType type = InputType.Button;
        public KeyCode positive = KeyCode.None;
        public KeyCode negative = KeyCode.None;
        public KeyCode altPositive = KeyCode.None;
        public KeyCode altNegative = KeyCode.None;
        public int joystick;
        public int axis;
        public float deadZone;
        public float sensitivity = 1f;
        public float gravity = 1f;
        public bool invert;

        // An axis index outside the joystick's axes (a scan that found none reports -1) keeps the current axis.
        public void SetAnalogAxis(int joystick, int axis)
        {
            this.joystick = joystick;
            if (axis >= 0 && axis < InputManager.AxesPerJoystick)
            {
                this.axis = axis;
            }
        }
    }

    public class InputConfiguration
    {
        public string name;
        public List<AxisConfiguration> axes = new List<AxisConfiguration>();

        public InputConfiguration(string name)
        {
            this.name = name;
        }
    }
}
