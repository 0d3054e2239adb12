// Stand-in for the TeamUtility InputManager: keeps the input configurations and their axis bindings, and runs key and joystick-axis scans against UnityEngine.Input (joystick axes read as "joy_J_axis_A").
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TeamUtility.IO
{
    public delegate bool KeyScanHandler(KeyCode key, object[] userData);
    public delegate bool AxisScanHandler(int axis, object[] userData);

    public class InputManager : MonoBehaviour
    {
        internal const int AxesPerJoystick = 10;
        const float AxisScanThreshold = 0.5f;

        static InputManager instance;
        static readonly KeyCode[] allKeys = (KeyCode[])Enum.GetValues(typeof(KeyCode));

        public List<InputConfiguration> inputConfigurations = new List<InputConfiguration>();
        public string defaultConfiguration = "Default";

        InputConfiguration current;
        KeyScanHandler keyScan;
        AxisScanHandler axisScan;
        int scanJoystick;
        float scanEnd;
        string scanCancelButton;
        object[] scanUserData;
        int scanId;

        // The configuration named defaultConfiguration, else the first one, else a new empty one by that name.
        public static InputConfiguration CurrentConfiguration
        {
            get
            {
                InputManager m = Instance;
                if (m.current == null || !m.inputConfigurations.Contains(m.current))
                {
                    m.current = m.inputConfigurations.Find(c => c != null && c.name == m.defaultConfiguration) ?? m.inputConfigurations.Find(c => c != null);
                    if (m.current == null)
                    {
                        m.current = new InputConfiguration(m.defaultConfiguration);
                        m.inputConfigurations.Add(m.current);
                    }
                }
                return m.current;
            }
        }

        // The InputManager of the scene, or a hidden one kept across scenes when the scene has none.
        static InputManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<InputManager>();
                }
                if (instance == null)
                {
                    GameObject go = new GameObject("InputManager");
                    go.hideFlags = HideFlags.HideAndDontSave;
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<InputManager>();
                }
                return instance;
            }
        }

        public static AxisConfiguration GetAxisConfiguration(string axisName)
        {
            return CurrentConfiguration.axes.Find(a => a != null && a.name == axisName);
        }

        // The handler gets the first key pressed after the scan starts; the scan goes on while it returns false.
        // On timeout or the cancel button it gets KeyCode.None and the scan ends.
        public static void StartKeyScan(KeyScanHandler scanHandler, float timeout, string cancelScanButton, params object[] userData)
        {
            InputManager m = Instance;
            m.StopScan();
            m.keyScan = scanHandler;
            m.BeginScan(timeout, cancelScanButton, userData);
        }

        // The handler gets the index of the first axis of the joystick moved past half its range; the scan goes on while it returns false.
        // On timeout or the cancel button it gets -1 and the scan ends.
        public static void StartJoystickAxisScan(AxisScanHandler scanHandler, int joystick, float timeout, string cancelScanButton, params object[] userData)
        {
            InputManager m = Instance;
            m.StopScan();
            m.axisScan = scanHandler;
            m.scanJoystick = joystick;
            m.BeginScan(timeout, cancelScanButton, userData);
        }

        void BeginScan(float timeout, string cancelScanButton, object[] userData)
        {
            scanEnd = Time.realtimeSinceStartup + timeout;
            scanCancelButton = cancelScanButton;
            scanUserData = userData;
            scanId++;
        }

        void StopScan()
        {
            keyScan = null;
            axisScan = null;
            scanUserData = null;
        }

        // Ends the scan when its handler took the input; true when this scan is over (taken, or replaced by one the handler started).
        bool Found(bool taken, int id)
        {
            if (scanId != id)
            {
                return true;
            }
            if (taken)
            {
                StopScan();
            }
            return taken;
        }

        void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        void Update()
        {
            if (keyScan == null && axisScan == null)
            {
                return;
            }
            KeyScanHandler key = keyScan;
            AxisScanHandler axis = axisScan;
            object[] data = scanUserData;
            int id = scanId;
            bool cancelled = !string.IsNullOrEmpty(scanCancelButton) && Input.GetButtonDown(scanCancelButton);
            if (cancelled || Time.realtimeSinceStartup >= scanEnd)
            {
                StopScan();
                if (key != null)
                {
                    key(KeyCode.None, data);
                }
                else
                {
                    axis(-1, data);
                }
                return;
            }
            if (key != null)
            {
                foreach (KeyCode k in allKeys)
                {
                    if (k != KeyCode.None && Input.GetKeyDown(k) && Found(key(k, data), id))
                    {
                        return;
                    }
                }
            }
            else
            {
                for (int a = 0; a < AxesPerJoystick; a++)
                {
                    if (Mathf.Abs(Input.GetAxisRaw("joy_" + scanJoystick + "_axis_" + a)) >= AxisScanThreshold && Found(axis(a, data), id))
                    {
                        return;
                    }
                }
            }
        }
    }
}
