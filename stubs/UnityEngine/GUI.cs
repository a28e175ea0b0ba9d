// Stand-in for the Unity engine: GUI, GUIStyle, Graphics and Cursor. Drawing records each text and image with
// its rectangle into the frame (PlayerLoop.LastFrame), so that the host can print the screen. No pixels are made.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class Font : Object
    {
        public Material material;
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public bool richText;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
        }
    }

    public class GUIContent
    {
        public string text;
        public Texture image;
        public GUIContent(string text) { this.text = text; }
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static int depth;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static bool enabled = true;

        public static void Label(Rect position, string text) { Label(position, text, null); }
        /// <summary>
        /// The style is not used, so its font, size and alignment leave no trace in the recorded
        /// call, while Unity draws the text with them.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (Event.current != null && Event.current.type == EventType.Repaint && !string.IsNullOrEmpty(text))
                PlayerLoop.Drawing.Add(new DrawCall { rect = position, text = text });
        }
        public static void DrawTexture(Rect position, Texture image)
        {
            if (Event.current != null && Event.current.type == EventType.Repaint)
                PlayerLoop.Drawing.Add(new DrawCall { rect = position, texture = image });
        }
        public static void DrawTexture(Rect position, Texture image, ScaleMode mode) { DrawTexture(position, image); }
    }

    public static class Graphics
    {
        public static void DrawTexture(Rect screenRect, Texture texture) { GUI.DrawTexture(screenRect, texture); }
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int left, int right, int top, int bottom, Color color)
        {
            GUI.DrawTexture(screenRect, texture);
        }
        /// <summary>
        /// Both Blit overloads do nothing here, while Unity copies source into dest, through the
        /// material's shader when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class Cursor
    {
        public static Texture2D current { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode) { current = texture; }
    }

    public enum CursorMode { Auto, ForceSoftware }
}
