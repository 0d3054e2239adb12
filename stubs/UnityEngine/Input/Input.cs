// Stand-in for Unity's Input (UnityEngine): no devices; the host or a test sets keys and acceleration, and the game reads them with Unity's getters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        // One pressable thing: a change set during frame N is seen from frame N+1 on, as Unity polls devices at the start of a frame.
        class Held
        {
            public bool current, previous;
            public int changeFrame = -1;

            // Also effective when the clock was reset (EngineLoop.Reset) after the change.
            bool Effective
            {
                get { return Time.frameCount >= changeFrame || Time.frameCount < changeFrame - 1; }
            }

            public bool Now
            {
                get { return Effective ? current : previous; }
            }

            public bool Down
            {
                get { return Time.frameCount == changeFrame && current && !previous; }
            }

            public bool Up
            {
                get { return Time.frameCount == changeFrame && !current && previous; }
            }

            public void Set(bool value)
            {
                if (Effective)
                {
                    previous = current;
                }
                current = value;
                changeFrame = Time.frameCount + 1;
            }
        }

        static readonly Dictionary<string, Held> held = new Dictionary<string, Held>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touchList = new Touch[0];
        static string[] joystickNames = new string[0];
        static Vector3 accel, mouse;

        /// <summary>
        /// Only these names are known here, so any other name given to GetKey(string) or
        /// GetKeyDown(string), such as "left shift", throws, while Unity accepts every key name it
        /// defines.
        /// </summary>
        static readonly Dictionary<string, KeyCode> keyNames = new Dictionary<string, KeyCode>
        {
            { "backspace", KeyCode.Backspace }, { "return", KeyCode.Return }, { "space", KeyCode.Space },
            { "a", KeyCode.A }, { "d", KeyCode.D }, { "g", KeyCode.G }, { "h", KeyCode.H }, { "s", KeyCode.S }, { "w", KeyCode.W }, { "x", KeyCode.X },
            { "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow }, { "right", KeyCode.RightArrow }, { "left", KeyCode.LeftArrow }
        };

        static Held Get(string id)
        {
            Held h;
            if (!held.TryGetValue(id, out h))
            {
                h = new Held();
                held[id] = h;
            }
            return h;
        }

        static string KeyId(KeyCode key)
        {
            return "k" + (int)key;
        }

        static string KeyId(string name)
        {
            KeyCode key;
            if (name == null || !keyNames.TryGetValue(name.ToLowerInvariant(), out key))
            {
                throw new ArgumentException("Input Key named: " + name + " is unknown");
            }
            return KeyId(key);
        }

        // ---- stand-in-only setters ----
        /// <summary>Presses or releases a key; GetKeyDown/GetKeyUp see the change during the next frame only.</summary>
        public static void SetKey(KeyCode key, bool pressed) { Get(KeyId(key)).Set(pressed); }

        /// <summary>Sets the accelerometer reading.</summary>
        public static void SetAcceleration(Vector3 value) { accel = value; }

        /// <summary>Releases everything and clears all values (between tests).</summary>
        public static void ResetAll()
        {
            held.Clear();
            axes.Clear();
            touchList = new Touch[0];
            joystickNames = new string[0];
            accel = mouse = Vector3.zero;
        }

        // ---- Unity's getters ----
        public static bool GetKey(KeyCode key) { return Get(KeyId(key)).Now; }
        public static bool GetKeyDown(KeyCode key) { return Get(KeyId(key)).Down; }
        public static bool GetKeyUp(KeyCode key) { return Get(KeyId(key)).Up; }
        public static bool GetKey(string name) { return Get(KeyId(name)).Now; }
        public static bool GetKeyDown(string name) { return Get(KeyId(name)).Down; }
        /// <summary>
        /// An unknown button name is not an error here; Unity throws an ArgumentException for a
        /// button that is not set up in the Input Manager.
        /// </summary>
        public static bool GetButtonDown(string buttonName) { return Get("b" + buttonName).Down; }
        public static bool GetMouseButton(int button) { return Get("m" + button).Now; }
        public static bool GetMouseButtonDown(int button) { return Get("m" + button).Down; }
        public static bool GetMouseButtonUp(int button) { return Get("m" + button).Up; }

        /// <summary>
        /// An axis name with no value gives 0 here; Unity throws an ArgumentException for an axis
        /// that is not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float v;
            return axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        /// <summary>
        /// Gives the same value as GetAxis here; in Unity GetAxis is smoothed over time and only
        /// GetAxisRaw returns the unfiltered value.
        /// </summary>
        public static float GetAxisRaw(string axisName)
        {
            return GetAxis(axisName);
        }

        public static Vector3 mousePosition
        {
            get { return mouse; }
        }

        public static Vector3 acceleration
        {
            get { return accel; }
        }

        public static int touchCount
        {
            get { return touchList.Length; }
        }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchList.Length)
            {
                throw new ArgumentException("Index out of bounds.");
            }
            return touchList[index];
        }

        public static string[] GetJoystickNames()
        {
            return (string[])joystickNames.Clone();
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Return = 13, Space = 32, A = 97, D = 100, G = 103, H = 104, S = 115, W = 119, X = 120, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4
    }
}
