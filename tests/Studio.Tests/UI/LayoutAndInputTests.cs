/*
 * Tests small layout and input components in a Unity scene: the password visibility toggle, a grid
 * that wraps its children, a scroll rect that sizes itself to its content within limits, and a
 * timed loading ellipsis. Layout results are read after forcing a rebuild or changing the content
 * size.
 */
using System.Collections.Generic;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.UI.Inputs;
using Studio.Tests.Support;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.UI
{
    public class LayoutAndInputTests : UnityScene
    {
        [Fact]
        public void Password_eye_button_shows_then_hides_the_typed_password()
        {
            var toggle = Create<ShowHidePassword>();
            var field = toggle.GetComponentInChildren<TMP_InputField>();
            var eye = toggle.gameObject.AddComponent<Button>();
            eye.onClick.AddListener(toggle.ToggleVisibility);

            // The first click reveals the text as Standard content; the second click masks it
            // again.
            Click(eye);
            Assert.Equal(TMP_InputField.ContentType.Standard, field.contentType);
            Click(eye);
            Assert.Equal(TMP_InputField.ContentType.Password, field.contentType);
        }

        [Fact]
        public void Dynamic_grid_wraps_a_child_that_does_not_fit_the_row()
        {
            // The grid is 200 wide with 10 horizontal and 5 vertical spacing, and each cell is 80
            // by 20.
            var grid = Create<DynamicGridLayoutGroup>(g => { g.spacing = new Vector2(10, 5); ((RectTransform)g.transform).sizeDelta = new Vector2(200, 100); });
            var cells = new RectTransform[3];
            for (int i = 0; i < 3; i++)
            {
                cells[i] = (RectTransform)new GameObject("cell" + i, typeof(RectTransform)).transform;
                cells[i].SetParent(grid.transform, false);
                cells[i].sizeDelta = new Vector2(80, 20);
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)grid.transform);

            // Cell centres: cell 1 sits at 80 + 10 + 40 = 130, half a cell height down; a third
            // cell would need 260 > 200, so it wraps.
            Assert.Equal(new Vector2(130, -10), cells[1].anchoredPosition);
            // Cell 2 starts a new row at x 40, with y = -(20 + 5 + 10) = -35.
            Assert.Equal(new Vector2(40, -35), cells[2].anchoredPosition);
        }

        [Fact]
        public void Scroll_rect_follows_its_content_height_within_its_limits()
        {
            var content = (RectTransform)new GameObject("content", typeof(RectTransform)).transform;
            // Vertical limits of 50 to 200 are written to the layout element's preferred height,
            // because _affectLayoutElement is set.
            var scroll = Create<ScrollRectWithMinMaxSize>(s =>
            {
                s.content = content;
                content.SetParent(s.transform, false);
                s.gameObject.AddComponent<LayoutElement>();
                Set(s, "_affectLayoutElement", true);
                s.m_hasVerticalConstrain = s.m_hasVerticalMin = s.m_hasVerticalMax = true;
                s.m_verticalMin = 50; s.m_verticalMax = 200;
            });
            var element = scroll.GetComponent<LayoutElement>();

            // Content of 500 is clamped to 200, content of 10 is raised to 50, and content of 120
            // passes through unchanged.
            content.sizeDelta = new Vector2(100, 500);
            Assert.Equal(200, element.preferredHeight);
            content.sizeDelta = new Vector2(100, 10);
            Assert.Equal(50, element.preferredHeight);
            content.sizeDelta = new Vector2(100, 120);
            Assert.Equal(120, element.preferredHeight);
        }

        [Fact]
        public void Scroll_rect_without_a_layout_element_takes_its_content_height_itself()
        {
            var content = (RectTransform)new GameObject("content", typeof(RectTransform)).transform;
            // Without a layout element, the scroll rect resizes its own rect to the content
            // height.
            var scroll = Create<ScrollRectWithMinMaxSize>(s => { s.content = content; content.SetParent(s.transform, false); s.m_hasVerticalConstrain = true; });
            content.sizeDelta = new Vector2(100, 300);
            Assert.Equal(300, ((RectTransform)scroll.transform).rect.height);
        }

        [Fact]
        public void Loading_ellipsis_grows_every_half_second_and_starts_over()
        {
            // Quarter-second frames make two frames half a second.
            PlayerLoop.FrameSeconds = 0.25f;
            var dots = Create<AnimatedEllipsis>();
            var seen = new List<string> { dots.EllipsesText };
            for (int i = 0; i < 3; i++)
            {
                PlayerLoop.RunFrames(2);
                seen.Add(dots.EllipsesText);
            }
            // Restores the 60 fps frame length for later tests.
            PlayerLoop.FrameSeconds = 1f / 60;

            // The text grows from one to three dots, then starts over at one.
            Assert.Equal(new[] { ".", "..", "...", "." }, seen);
        }
    }
}
