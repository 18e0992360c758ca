using Assets.Studio2.Scripts.Managers;
using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI
{
    /// <summary>
    /// Grab pointers for resize handles. A handle asks for its pointer every frame it is hovered or dragged;
    /// once a frame passes without a request the default pointer comes back.
    /// </summary>
    public class MouseManager : MonoBehaviour
    {
        private static MouseManager s_instance;

        public static MouseManager I
        {
            get
            {
                // Created on first access. Unity's == also reports a destroyed instance as null,
                // so a destroyed manager is replaced by a new one.
                if (s_instance == null)
                    s_instance = new GameObject(nameof(MouseManager)).AddComponent<MouseManager>();
                return s_instance;
            }
        }

        private int _frame;
        private int _lastRequestFrame = -1;
        private MouseCursorState _grabState = MouseCursorState.DEFAULT;

        public void SetHorizontalGrab() => RequestGrab(MouseCursorState.RESIZE_HORIZONTAL);

        public void SetVerticalGrab() => RequestGrab(MouseCursorState.RESIZE_VERTICAL);

        public void SetDiagonalTopBottomGrab() => RequestGrab(MouseCursorState.MOVE_4_WAYS);

        private void RequestGrab(MouseCursorState state)
        {
            _lastRequestFrame = _frame;
            _grabState = state;
            StudioMouseCursorManager.SetCursorState(state);
        }

        private void Update()
        {
            _frame++;
            // One Update may pass between requests. A grab requested at frame 5 survives the
            // Update at frame 6 (6 - 5 = 1) and is reset at frame 7 (7 - 5 = 2), whatever the
            // order of handlers and Update within a frame.
            if (_grabState == MouseCursorState.DEFAULT || _frame - _lastRequestFrame <= 1)
                return;

            // Another pointer (e.g. drag and drop) set since the last grab stays as it is.
            if (StudioMouseCursorManager.currentState == _grabState)
                StudioMouseCursorManager.SetCursorState(MouseCursorState.DEFAULT);
            _grabState = MouseCursorState.DEFAULT;
        }
    }
}
