/*
 * Cursor states grouped by hundreds: zero is the default, the 100s cover drag and drop, and the
 * 200s cover resizing, moving and expanding.
 */
namespace Assets.Studio2.Scripts.Managers
{
    public enum MouseCursorState
    {
        DEFAULT = 0,
        DRAG_AND_DROP_PICKABLE = 100,
        DRAG_AND_DROP_DROPPABLE = 101,
        DRAG_AND_DROP_DRAGGING = 102,
        RESIZE_HORIZONTAL = 200,
        RESIZE_VERTICAL = 201,
        MOVE_4_WAYS = 202,
		EXPAND_LEFT = 210,
        EXPAND_RIGHT = 211,
        EXPAND_TOP = 212,
        EXPAND_BOTTOM = 213,
    }
}
