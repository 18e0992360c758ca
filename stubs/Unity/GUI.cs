// Stands in for UnityEngine's immediate-mode GUI (GUI, GUISkin, GUIStyle) and Gizmos: labels, lines and
// styles draw nothing; a GUI.Button reports a click when the left mouse button went down inside it this frame.
namespace UnityEngine
{
    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { richText = other.richText; }
        public bool richText { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>True in the frame the left button went down over the rect (GUI rects count y down from the top).</summary>
        public static bool Button(Rect position, string text)
            => Input.GetMouseButtonDown(0) && position.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));

        /// <summary>Nothing is drawn.</summary>
        public static void Label(Rect position, string text) { }
        /// <summary>Nothing is drawn.</summary>
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public static class Gizmos
    {
        /// <summary>The colour the next lines would be drawn in.</summary>
        public static Color color { get; set; } = Color.white;
        /// <summary>Nothing is drawn.</summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
