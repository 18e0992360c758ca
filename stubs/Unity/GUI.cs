// Stands in for UnityEngine's immediate-mode GUI (GUI, GUISkin, GUIStyle) and Gizmos: labels, lines and
// styles draw nothing; a GUI.Button reports a click when the left mouse button went down inside it this frame, once:
// the click is then used, as Unity's event is, so no later button of the frame sees it.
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
        {
            if (s_usedFrame == Time.frameCount || !Input.GetMouseButtonDown(0) || !position.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
                return false;
            s_usedFrame = Time.frameCount;
            return true;
        }

        static int s_usedFrame = -1;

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
