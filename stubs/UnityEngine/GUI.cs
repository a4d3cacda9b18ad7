// Stand-in for Unity's immediate-mode GUI (UnityEngine): GUI.Label keeps the last text drawn; GUIStyle keeps its settings.
using UnityStandIn;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>The text of the last GUI.Label call (null before any); cleared on reset.</summary>
        public static string LastLabel;

        static GUI() { Hooks.OnReset += () => LastLabel = null; }

        public static void Label(Rect position, string text, GUIStyle style) { LastLabel = text; }
    }
}
