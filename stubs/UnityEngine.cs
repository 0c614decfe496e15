// Stand-in for the game engine (UnityEngine), with only the members the plug-in calls. The renderer
// is not rebuilt: GUI.Label and GUI.Box record what would be drawn in GUI.Drawn, and GUIStyle
// measures text plainly from its characters. The game's side sets Screen, Time and QualitySettings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> _loaded = new List<Object>();
        private bool _destroyed;

        public Object() { _loaded.Add(this); }

        public string name { get; set; }

        // An unloaded object compares equal to null, as the engine's objects do.
        public static void DestroyImmediate(Object obj)
        {
            obj._destroyed = true;
            _loaded.Remove(obj);
        }

        internal static T[] Loaded<T>() => _loaded.OfType<T>().ToArray();

        public static bool operator ==(Object left, Object right) =>
            IsNull(left) ? IsNull(right) : ReferenceEquals(left, right);

        public static bool operator !=(Object left, Object right) => !(left == right);

        public override bool Equals(object other) => base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();

        private static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj._destroyed;
    }

    public class MonoBehaviour : Object { }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Loaded<T>();
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class RectOffset { }

    public enum TextAnchor { UpperLeft, MiddleLeft }

    public enum ColorSpace { Gamma, Linear }

    public static class QualitySettings
    {
        public static ColorSpace activeColorSpace { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
    }

    public static class Time
    {
        public static float unscaledTime { get; set; }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        /// <summary>
        /// When min exceeds max this always returns min, whereas Unity's Mathf.Clamp returns max
        /// for a value not below min.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
        public static float Ceil(float f) => (float)Math.Ceiling(f);
    }

    public class GUIContent
    {
        public GUIContent(string text) { this.text = text ?? string.Empty; }

        public string text { get; }
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        private static readonly Regex _tags = new Regex("<[^>]*>");

        public GUIStyle() { }

        // The copy gets its own normal state, so changing its text colour leaves this one alone.
        public GUIStyle(GUIStyle other)
        {
            font = other.font;
            fontSize = other.fontSize;
            alignment = other.alignment;
            richText = other.richText;
            wordWrap = other.wordWrap;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            padding = other.padding;
            normal.textColor = other.normal.textColor;
        }

        public Font font;
        public int fontSize;
        public TextAnchor alignment;
        public bool richText;
        public bool wordWrap;
        public float fixedWidth;
        public float fixedHeight;
        public RectOffset padding = new RectOffset();
        public GUIStyleState normal = new GUIStyleState();

        // A size of 0 means the label font's own size.
        private float Size => fontSize > 0 ? fontSize : 13f;

        public float lineHeight => Size * 1.2f;

        // Every visible character is half the font size wide; tags count for nothing in rich text.
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = Lines(content);
            return new Vector2(lines.Max(line => line.Length) * Size / 2f, lines.Length * lineHeight);
        }

        /// <summary>
        /// Wrapping here cuts each line after a fixed count of characters without looking for
        /// spaces, where Unity breaks at words by glyph widths.
        /// </summary>
        public float CalcHeight(GUIContent content, float width)
        {
            int perLine = Math.Max(1, (int)(width / (Size / 2f)));
            int count = 0;
            foreach (string line in Lines(content))
                count += wordWrap ? Math.Max(1, (line.Length + perLine - 1) / perLine) : 1;
            return count * lineHeight;
        }

        private string[] Lines(GUIContent content) =>
            (richText ? _tags.Replace(content.text, string.Empty) : content.text).Split('\n');
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        private static readonly Stack<Vector2> _origins = new Stack<Vector2>();
        private static Vector2 _origin;

        // What the renderer would draw: the rectangle on screen, the text and the font's name
        // (null for the label font).
        public static readonly List<(Rect Rect, string Text, string Font)> Drawn =
            new List<(Rect, string, string)>();

        public static Color color = Color.white;
        public static Color contentColor = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>
        /// Only the style's font is kept here, whereas Unity also applies the style's size, colour,
        /// alignment and rich text when drawing.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) =>
            Draw(position, text, style.font);

        public static void Box(Rect position, string text) => Draw(position, text, null);

        public static void BeginGroup(Rect position)
        {
            _origins.Push(_origin);
            _origin = new Vector2(_origin.x + position.x, _origin.y + position.y);
        }

        public static void EndGroup() => _origin = _origins.Pop();

        /// <summary>
        /// Nothing is clipped and no scroll bars are drawn, and the scroll position comes back as
        /// passed, where Unity returns it moved by the user's input.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            BeginGroup(new Rect(position.x - scrollPosition.x, position.y - scrollPosition.y,
                viewRect.width, viewRect.height));
            return scrollPosition;
        }

        public static void EndScrollView() => EndGroup();

        private static void Draw(Rect position, string text, Font font) =>
            Drawn.Add((new Rect(_origin.x + position.x, _origin.y + position.y, position.width,
                position.height), text, font?.name));
    }
}
