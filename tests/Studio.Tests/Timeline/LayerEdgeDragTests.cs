/*
 * Feeds a left-edge resize handler pointer events and checks the side it reports on start and end,
 * the summed drag delta and the mouse cursor state.
 */
using Assets.Studio2.Scripts.Managers;
using Entities.Helper;
using Studio.Tests.Support;
using Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.DragResizeBarLogic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class LayerEdgeDragTests : UnityScene
    {
        [Fact]
        public void Dragging_a_layer_s_left_edge_reports_the_start_side_and_the_resize_cursor_follows_the_hover()
        {
            // A Left handle reports the Start side.
            var edge = Create<TimelineBarRectResizeHandler>(h => h.type = ResizeType.Left);
            ResizeHandlerSide started = ResizeHandlerSide.NotFound, ended = ResizeHandlerSide.NotFound;
            var moved = Vector2.zero;
            edge.onResizeBarStart += (_, side) => started = side;
            edge.onBarResize += (_, delta) => moved += delta;
            edge.onResizeBarEnd += (_, side) => ended = side;
            var pointer = new PointerEventData(EventSystem.current) { delta = new Vector2(-12, 0) };

            edge.OnPointerEnter(pointer);
            Assert.Equal(MouseCursorState.RESIZE_HORIZONTAL, StudioMouseCursorManager.currentState);
            edge.OnBeginDrag(pointer);
            edge.OnDrag(pointer);
            // The pointer leaves during the drag; the cursor is checked only after the drag ends,
            // when it is back to DEFAULT.
            edge.OnPointerExit(pointer);
            edge.OnEndDrag(pointer);

            // One drag event of -12 gives a total of -12.
            Assert.Equal((ResizeHandlerSide.Start, ResizeHandlerSide.Start, -12f), (started, ended, moved.x));
            Assert.Equal(MouseCursorState.DEFAULT, StudioMouseCursorManager.currentState);
        }
    }
}
