// Stands in for UnityEngine's Cursor: there is no OS pointer to draw, so the cursor holds the texture,
// hotspot and mode it was last given.
namespace UnityEngine
{
    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }

    public static class Cursor
    {
        public static Texture2D texture { get; private set; }
        public static Vector2 hotspot { get; private set; }
        public static CursorMode mode { get; private set; }

        /// <summary>A null texture brings back the system's default arrow.</summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
            Cursor.hotspot = texture == null ? Vector2.zero : hotspot;
            mode = cursorMode;
        }
    }
}
