/*
 * Checks the tooltip delay using a popup panel, the tooltip manager and an invoker whose private
 * tooltipText is set. With 0.1 s frames, the panel is still hidden 2 frames after pointer enter.
 * It is visible with the invoker's text after 6 more frames, and hidden again 5 frames after
 * pointer exit.
 */
using Assets.Studio2.Scripts.UI.Tooltip;
using Studio.Tests.Support;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Studio.Tests.UI
{
    public class TooltipTests : UnityScene
    {
        [Fact]
        public void Hovering_a_control_shows_its_tooltip_after_the_delay_and_leaving_hides_it()
        {
            var panel = Create<TooltipPopupPanel>();
            Create<TooltipsManager>();
            var invoker = Create<TooltipInvokerWithText>(i => Set(i, "tooltipText", "Start recording"));
            // At 0.1 s a frame, the delay must lie beyond 0.2 s and within 0.8 s of entering.
            PlayerLoop.FrameSeconds = 0.1f;

            invoker.OnPointerEnter(new PointerEventData(EventSystem.current));
            PlayerLoop.RunFrames(2);
            // Results go into locals so the default 1/60 frame time is put back before any assert
            // can throw.
            bool shownEarly = panel.IsVisible;
            PlayerLoop.RunFrames(6);
            bool shown = panel.IsVisible;
            string text = panel.TooltipText;
            invoker.OnPointerExit(new PointerEventData(EventSystem.current));
            PlayerLoop.RunFrames(5);
            PlayerLoop.FrameSeconds = 1f / 60;

            Assert.False(shownEarly);
            Assert.True(shown);
            Assert.Equal("Start recording", text);
            Assert.False(panel.IsVisible);
        }
    }
}
