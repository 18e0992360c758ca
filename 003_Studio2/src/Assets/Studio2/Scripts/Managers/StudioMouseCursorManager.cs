using UnityEngine;

namespace Assets.Studio2.Scripts.Managers
{
    /// <summary>
    /// Sets the mouse pointer to the icon the StudioIconManager holds for a cursor state (the system arrow when it holds none).
    /// </summary>
    public static class StudioMouseCursorManager
    {
        public static MouseCursorState currentState { get; private set; } = MouseCursorState.DEFAULT;

        /// <summary>A request for the state already shown is skipped unless forced, which sets the pointer again.</summary>
        public static void SetCursorState(MouseCursorState state, bool force = false)
        {
            // The early return comes before any lookup, so repeat calls change nothing.
            if (state == currentState && !force)
                return;

            // The state is recorded even when no icon is found, so a repeat of it is skipped
            // later.
            currentState = state;

            Sprite icon = null;
            // DEFAULT never looks up an icon and always gets the system arrow.
            if (state != MouseCursorState.DEFAULT)
                StudioIconManager.Config?.mouseCursorIcons.TryGetValue(state, out icon);

            if (icon == null || icon.texture == null)
            {
                // A null texture puts back the system cursor.
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                return;
            }

            // The sprite's pivot (pixels from the bottom left) is the hotspot; the cursor counts from the top left.
            var hotspot = new Vector2(icon.pivot.x, icon.rect.height - icon.pivot.y);
            // A pivot of (4, 28) in a sprite 32 pixels high gives the hotspot (4, 4).
            Cursor.SetCursor(icon.texture, hotspot, CursorMode.Auto);
        }
    }
}
