// Stand-in for the Unity engine: immediate-mode GUI (draws are recorded for EngineHost.RunGUI; nothing is shown).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperLeft, MiddleCenter = 4 }

    public static class GUI
    {
        internal static List<GuiDrawCall> pass;
        static GUISkin skinField;

        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get => skinField ??= new GUISkin(); }

        /// <summary>
        /// The style argument is dropped, so font size, style, alignment and text colour never
        /// reach the recorded call, whereas Unity draws with the style.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => pass?.Add(new GuiDrawCall(position, text, null, color));
        public static void DrawTexture(Rect position, Texture image) => pass?.Add(new GuiDrawCall(position, null, image, color));
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            normal.textColor = other.normal.textColor;
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }
}
