// Stand-in for Unity's immediate-mode GUI and GUILayout (UnityEngine): draws nothing; controls return their input unchanged unless a test clicks them, and the texts drawn this frame are recorded.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static readonly List<string> labels = new List<string>();
        static readonly List<string> buttons = new List<string>();
        static readonly List<string> clicks = new List<string>();

        /// <summary>
        /// Only stored here; Unity tints every control it draws afterwards with this color.
        /// </summary>
        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;

        /// <summary>Texts of the labels (GUI and GUILayout) drawn since this frame's Repaint event began.</summary>
        public static IList<string> drawnLabels
        {
            get { return labels.AsReadOnly(); }
        }

        /// <summary>Texts of the buttons, toggles and grid cells drawn since this frame's Repaint event began.</summary>
        public static IList<string> drawnButtons
        {
            get { return buttons.AsReadOnly(); }
        }

        /// <summary>Clicks the next enabled Button, Toggle or SelectionGrid cell drawn with this text (once).</summary>
        public static void Click(string text)
        {
            clicks.Add(text);
        }

        /// <summary>A new program has drawn nothing and has no click waiting.</summary>
        internal static void ResetState()
        {
            NewFrame();
            clicks.Clear();
            color = Color.white;
            enabled = true;
        }

        internal static void NewFrame()
        {
            labels.Clear();
            buttons.Clear();
        }

        internal static void DrawLabel(string text)
        {
            labels.Add(text ?? "");
        }

        internal static bool DrawClickable(string text)
        {
            buttons.Add(text ?? "");
            return enabled && clicks.Remove(text ?? "");
        }

        public static void Label(Rect position, string text)
        {
            DrawLabel(text);
        }

        public static bool Button(Rect position, string text)
        {
            return DrawClickable(text);
        }

        public static bool Toggle(Rect position, bool value, string text)
        {
            return DrawClickable(text) ? !value : value;
        }

        public static string TextField(Rect position, string text)
        {
            return text;
        }

        public static string PasswordField(Rect position, string password, char maskChar)
        {
            return password;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            return value;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        /// <summary>
        /// Empty here; in Unity this call lets the user drag the current window around with the
        /// mouse.
        /// </summary>
        public static void DragWindow()
        {
        }
    }

    public static class GUILayout
    {
        /// <summary>
        /// The options are ignored here and in the other GUILayout controls, while Unity sizes each
        /// control from them.
        /// </summary>
        public static void Label(string text, params GUILayoutOption[] options)
        {
            GUI.DrawLabel(text);
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return GUI.DrawClickable(text);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            return GUI.DrawClickable(text) ? !value : value;
        }

        /// <summary>
        /// xCount is ignored here; Unity lays the cells out in rows of that many columns.
        /// </summary>
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            int result = selected;
            for (int i = 0; texts != null && i < texts.Length; i++)
            {
                if (GUI.DrawClickable(texts[i]))
                {
                    result = i;
                }
            }
            return result;
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            return text;
        }

        public static void Space(float pixels)
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Type.FixedWidth, width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Type.FixedHeight, height); }
    }

    public sealed class GUILayoutOption
    {
        internal enum Type
        {
            FixedWidth, FixedHeight, StretchWidth, StretchHeight
        }

        internal readonly Type type;
        internal readonly object value;

        internal GUILayoutOption(Type type, object value)
        {
            this.type = type;
            this.value = value;
        }
    }

    public class GUIStyle
    {
        public string name { get; set; } = "";

        public GUIStyle()
        {
        }

        // Unity looks the name up in the current skin; here the style only carries the name.
        public static implicit operator GUIStyle(string str)
        {
            return new GUIStyle { name = str ?? "" };
        }
    }

    public class Event
    {
        static Event currentEvent;

        // A new Repaint event starts a frame's OnGUI pass: the texts recorded for the last frame are dropped.
        public static Event current
        {
            get { return currentEvent; }
            internal set
            {
                currentEvent = value;
                if (value != null && value.type == EventType.Repaint)
                {
                    GUI.NewFrame();
                }
            }
        }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
    }

    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8
    }
}
