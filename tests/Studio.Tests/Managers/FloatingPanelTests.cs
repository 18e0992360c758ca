/*
 * Creates canvases with floating panels on them, setting the panels' private popup and blocking
 * flags, and drives them through open actions, clicks and key presses. The first test toggles the
 * about popup with an allowed open action and closes it by clicking its blocker. It also checks
 * that Escape closes the popup, but not during recording. The second checks that opening or
 * pressing a panel brings its canvas to the front and that an action not allowed does nothing. A
 * blocking popup gets no click-outside blocker until it is made non-blocking.
 */
using Assets.Studio2.Scripts.Views.HelpAndSupportView;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI;
using Studio2.Scripts.Views.ProgressorView.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Studio.Tests.Managers
{
    public class FloatingPanelTests : ManagersScene
    {
        StudioCanvas Canvas() => Create<StudioCanvas>(c => c.gameObject.AddComponent<Canvas>());

        /// <summary>
        /// Each panel is parented to the given canvas, so the panel and its blocker are found by
        /// searching under that canvas.
        /// </summary>
        T Panel<T>(Component canvas, bool popup, bool blocking = false) where T : FloatingPanel => Create<T>(p =>
        {
            p.transform.SetParent(canvas.transform);
            Set(p, "_isPopup", popup);
            Set(p, "_isBlocking", blocking);
        });

        [Fact]
        public void The_about_button_toggles_its_popup_over_a_blocker_and_a_click_outside_or_esc_closes_it()
        {
            Managers();
            var about = Panel<AboutPanel>(Canvas(), popup: true);
            var button = Create<FloatingPanelOpenAction>(a =>
            {
                Set(a, "_allow", true);
                Set(a, "_identity", FloatingPanelIdentity.ABOUT_PANEL);
                Set(a, "_action", FloatingPanelOpenAction.FloatingPanelAction.TOGGLE);
            });
            Assert.False(about.IsVisible);

            button.DoIt();
            PlayerLoop.Tick();
            Assert.True(button.Value);
            Assert.Contains(about, FloatingPanel.VisiblePopupPanels);
            // The blocker is created under the popup's canvas, and clicking it closes the popup.
            Click(about.GetComponentInParent<Canvas>().GetComponentInChildren<BlockerClickingBehaviour>());
            Assert.False(about.IsVisible);

            FloatingPanel.Open(FloatingPanelIdentity.ABOUT_PANEL);
            StudioUIManager.uiContextManager.SetIsRecording(true);
            Press(Key.Escape);
            Assert.True(about.IsVisible); // Esc is ignored while recording
            StudioUIManager.uiContextManager.SetIsRecording(false);
            Press(Key.Escape);
            Assert.False(about.IsVisible);
            Assert.DoesNotContain(about, FloatingPanel.VisiblePopupPanels);
        }

        [Fact]
        public void Pressing_on_a_panel_brings_its_canvas_to_the_front_and_a_blocking_popup_has_no_click_outside()
        {
            Managers();
            Create<UICanvasRegister>();
            Create<UICanvasOrderController>();
            StudioCanvas back = Canvas(), front = Canvas();
            var progress = Panel<ProgressPanel>(back, popup: false);
            var whatsNew = Panel<WhatsNewPanel>(front, popup: true, blocking: true);
            // Unlike the about button, _allow is left unset here, so DoIt is refused.
            var button = Create<FloatingPanelOpenAction>(a => Set(a, "_identity", FloatingPanelIdentity.WHATS_NEW_PANEL));

            FloatingPanel.Open(FloatingPanelIdentity.PROGRESS_PANEL);
            button.DoIt(); // not allowed: nothing happens
            Assert.False(whatsNew.IsVisible);
            FloatingPanel.Open(FloatingPanelIdentity.WHATS_NEW_PANEL);
            Assert.True(front.GetThisCanvasOrder() > back.GetThisCanvasOrder());
            Assert.Null(front.GetComponentInChildren<BlockerClickingBehaviour>());

            // Pressing the progress panel raises the back canvas above the front one, and both
            // panels stay open.
            Click(progress);
            Assert.True(back.GetThisCanvasOrder() > front.GetThisCanvasOrder());
            Assert.True(whatsNew.IsVisible && progress.IsVisible);
            whatsNew.ConvertToNonBlocking(); // open: a click outside closes it now; blocking again (while closed), it has none
            Assert.NotNull(front.GetComponentInChildren<BlockerClickingBehaviour>());
            whatsNew.CloseFloatingPanel();
            whatsNew.ConvertToBlocking();
            whatsNew.OpenFloatingPanel();
            Assert.Null(front.GetComponentInChildren<BlockerClickingBehaviour>());
            whatsNew.CloseFloatingPanel();
        }
    }
}
