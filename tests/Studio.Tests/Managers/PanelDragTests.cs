/*
 * Tests FloatingPanel dragging and ResizeAblePanel corner resizing; the expected values take the
 * screen as 1920 by 1080. Drag feeds begin, drag and end events, moving Input.mousePosition
 * between them. Panel builds open panels pivoted at their top-left corner, and HookedPanel also
 * creates the managers and a draggable hook carrying the progress panel's identity. The tests
 * check snapping to the screen edge and to another panel a few pixels away, clamping inside the
 * screen, and resizing scaled by the user's UI scale within size limits and aspect.
 */
using Assets.Studio2.Scripts.Managers;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI;
using Studio2.Scripts.Views.ProgressorView.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Studio.Tests.Managers
{
    public class PanelDragTests : ManagersScene
    {
        /// <summary>
        /// The same PointerEventData goes to all three calls and only Input.mousePosition changes,
        /// so the panel's movement comes from the mouse position. A tick after OnDrag and after
        /// OnEndDrag lets per-frame work run before the asserts.
        /// </summary>
        static void Drag(FloatingPanel panel, Vector2 from, Vector2 to)
        {
            var data = new PointerEventData(EventSystem.current);
            Input.mousePosition = from;
            panel.OnBeginDrag(data);
            Input.mousePosition = to;
            panel.OnDrag(data);
            PlayerLoop.Tick();
            panel.OnEndDrag(data);
            PlayerLoop.Tick();
        }

        /// <summary>
        /// A pivot of (0, 1) makes position the panel's top-left corner, so x = 1520 puts a
        /// 400-wide panel's right side exactly on 1920.
        /// </summary>
        T Panel<T>(Vector2 size) where T : FloatingPanel => Create<T>(p =>
        {
            p.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
            p.GetComponent<RectTransform>().sizeDelta = size;
            p.DefaultOn = true;
        });

        ProgressPanel HookedPanel()
        {
            Managers();
            var panel = Panel<ProgressPanel>(new Vector2(400, 300));
            Create<FloatingPanelHookDraggable>(h => { h.identity = FloatingPanelIdentity.PROGRESS_PANEL; h.transform.position = new Vector3(480, 540); });
            PlayerLoop.Tick();
            return panel;
        }

        [Fact]
        public void A_panel_dragged_near_the_screen_edge_snaps_to_it_and_cannot_leave_the_screen()
        {
            var panel = HookedPanel();
            var start = panel.PanelTransform.position;

            // Trace: the mouse moves by 1510 - start.x, so the left edge lands at 1510 and the
            // right edge at 1910, 10 px inside the screen. The snap then moves the panel to x =
            // 1520, and y stays where it was.
            Drag(panel, new Vector2(500, 500), new Vector2(500 + (1920 - 400 - 10 - start.x), 500)); // 10 px short of the right edge
            Assert.Equal(1920 - 400, panel.PanelTransform.position.x, 2);
            Assert.Equal(start.y, panel.PanelTransform.position.y, 2);

            // A 4500 px upward move would carry the top far off screen; it is clamped so the
            // top-left pivot sits at y = 1080.
            Drag(panel, new Vector2(500, 500), new Vector2(500, 5000)); // far above the top
            Assert.Equal(1080, panel.PanelTransform.position.y, 2);
        }

        [Fact]
        public void A_panel_dragged_near_another_open_panel_snaps_beside_it()
        {
            var panel = HookedPanel();
            // The AboutPanel is 520 wide at x = 1400, so it covers 1400 to 1920 from the top of
            // the screen.
            var other = Panel<Assets.Studio2.Scripts.Views.HelpAndSupportView.AboutPanel>(new Vector2(520, 1080));
            other.PanelTransform.position = new Vector3(1400, 1080);
            var start = panel.PanelTransform.position;

            // Trace: the left edge lands at 988 and the right edge at 1388, 12 px short of the
            // other panel's left side. The snap moves the right edge onto 1400, giving x = 1000.
            Drag(panel, new Vector2(500, 500), new Vector2(500 + (1400 - 400 - 12 - start.x), 500)); // 12 px short of the other panel
            Assert.Equal(1400 - 400, panel.PanelTransform.position.x, 2);
        }

        [Fact]
        public void Dragging_the_corner_handle_resizes_the_panel_at_the_users_ui_scale_keeping_its_aspect_within_its_limits()
        {
            // A fresh preferences file, restored on dispose, so setting userScale to 2 does not
            // outlive this test.
            using var prefs = new TempPrefs();
            StudioRuntimeUnity.studioSettingsOptions.userScale.Value = 2;
            Create<UICanvasRegister>();
            Create<UIScaler>();
            var panel = new GameObject("panel", typeof(RectTransform)).GetComponent<RectTransform>();
            panel.sizeDelta = new Vector2(200, 100);
            var handle = Create<ResizeAblePanel>(h =>
            {
                Set(h, "_panel", panel);
                Set(h, "_resizeRight", true);
                Set(h, "_resizeBottom", true);
                Set(h, "_maintainAspect", true);
                Set(h, "_minSize", new Vector2(100, 50));
                Set(h, "_maxSize", new Vector2(300, 1000));
                Set(h, "_onStartResize", new UnityEngine.Events.UnityEvent());
                Set(h, "_onEndResize", new UnityEngine.Events.UnityEvent());
            });
            var data = new PointerEventData(EventSystem.current);
            handle.OnPointerEnter(data);
            PlayerLoop.Tick();
            // Pointing at the resize handle switches the cursor to the four-way move shape.
            Assert.Equal(MouseCursorState.MOVE_4_WAYS, StudioMouseCursorManager.currentState);

            Input.mousePosition = Vector3.zero;
            handle.OnBeginDrag(data);
            // Trace: 120 screen pixels at scale 2 are 60 UI units, so the width goes from 200 to
            // 260, and keeping the 2:1 aspect gives a height of 130.
            Input.mousePosition = new Vector3(120, 0); // 60 UI units at scale 2
            handle.OnDrag(data);
            Assert.Equal(new Vector2(260, 130), panel.sizeDelta);
            // Dragging far left asks for a negative width; the size is clamped to the 100 by 50
            // minimum, which also keeps the 2:1 aspect.
            Input.mousePosition = new Vector3(-2000, 0);
            handle.OnDrag(data);
            handle.OnEndDrag(data);
            Assert.Equal(new Vector2(100, 50), panel.sizeDelta);

            handle.OnPointerExit(data);
            // Within three frames of the pointer leaving, the cursor is back to default.
            PlayerLoop.RunFrames(3);
            Assert.Equal(MouseCursorState.DEFAULT, StudioMouseCursorManager.currentState);
            Object.DestroyImmediate(panel.gameObject);
        }
    }
}
