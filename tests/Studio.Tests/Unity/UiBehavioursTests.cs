/*
 * Exercises single UI behaviours on bare objects in the test's Unity scene. Private fields are
 * wired through Set when each component is created, and events are gathered into lists or
 * counters. The timed tests raise the frame length and put 1/60 back in a finally block.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.UI.Inputs;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS;
using Studio.Tests.Support;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.TextMeshUtilities;
using Studio2.Scripts.Views.GraphView.UI;
using Studio2.Scripts.Views.PlaybackView.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Unity
{
    public class UiBehavioursTests : UnityScene
    {
        [Fact]
        public void Clicking_a_tab_button_shows_its_tab_and_colours_the_buttons()
        {
            var first = new GameObject("first"); var second = new GameObject("second");
            // Tab 0 shows only first and tab 1 shows only second; the button targets tab 1, with
            // yellow as its on colour and grey as its off colour.
            var tabs = Create<TabStateSystem>(t => Set(t, "states", new[] { new TabState { visibleInState = new[] { first } }, new TabState { visibleInState = new[] { second } } }));
            var button = Create<TabStateButton>(b => { Set(b, "_tabSystem", tabs); Set(b, "_targetState", 1); Set(b, "_onStateColor", Color.yellow); Set(b, "_offStateColor", Color.grey); });
            var image = button.GetComponentInChildren<Image>();
            // Before any click the button shows its off colour.
            Assert.Equal(Color.grey, image.color);

            Click(button.GetComponentInChildren<Button>());

            Assert.Equal(1, tabs.CurrentState);
            Assert.False(first.activeSelf);
            Assert.True(second.activeSelf);
            Assert.Equal(Color.yellow, image.color);
            UnityEngine.Object.DestroyImmediate(first); UnityEngine.Object.DestroyImmediate(second);
        }

        [Fact]
        public void Playback_head_reports_the_first_slider_change_after_a_set_and_counts_presses()
        {
            var head = Create<PlaybackHead>();
            var slider = head.GetComponentInChildren<Slider>();
            var times = new List<float>(); int clicks = 0;
            head.onAnimationTimeUpdated += (_, t) => times.Add(t);
            head.onPlaybackHeadClicked += (_, _) => clicks++;

            // Of the three values set here, 0.25 and 0.5 are reported and 0.75 is not; the single
            // click counts as one press.
            head.SetSliderValue(0.25f);
            slider.value = 0.5f;
            Click(head);
            head.SetSliderValue(0.75f);

            Assert.Equal(new[] { 0.25f, 0.5f }, times);
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void Local_timer_counts_frames_shows_the_time_and_fires_its_trigger_once()
        {
            // With half-second frames, 5 frames make 2.5 s, which passes the 1 s trigger once;
            // "00:02:50" is the text expected for that time.
            PlayerLoop.FrameSeconds = 0.5f;
            try
            {
                var timer = Create<LocalTimer>();
                int fired = 0;
                timer.onSecondsTimerReached += (_, _) => fired++;
                timer.SetTimerEvent(1f);
                timer.StartStopWatch();
                PlayerLoop.RunFrames(5);

                Assert.Equal(2.5f, timer.currentTime);
                Assert.Equal("00:02:50", timer.currentTimeText.text);
                Assert.Equal(1, fired);
                timer.StopStopwatch();
                // Stopping resets the shown text to zeros.
                Assert.Equal("00:00:00", timer.currentTimeText.text);
            }
            finally { PlayerLoop.FrameSeconds = 1f / 60f; }
        }

        [Fact]
        public void Slider_drag_reports_the_value_when_the_pointer_is_released()
        {
            var drag = Create<SliderDrag>();
            // The value is set before the release, so the report must carry 0.4; reported starts
            // at -1 so a missing report shows.
            drag.GetComponentInChildren<Slider>().value = 0.4f;
            float reported = -1;
            drag.onSliderEndDrag += (_, v) => reported = v;

            Click(drag);

            Assert.Equal(0.4f, reported);
        }

        [Fact]
        public void Typed_text_ends_on_enter_and_the_focus_returns_to_nothing()
        {
            // The EventSystem is kept so the focus can be checked afterwards through
            // currentSelectedGameObject.
            var system = Create<EventSystem>();
            var field = Create<EditInputFieldOnDoubleClick>();
            Create<TextMeshInputReturnFocusScript>(s => Set(s, "inputFieldComponent", new List<TMP_InputField> { field }));
            string submitted = null;
            field.onSubmit.AddListener(t => submitted = t);

            Click(field);
            Assert.False(field.isFocused);
            // A clickCount of 2 stands for a double click; the single click before it must leave
            // the field unfocused.
            Click(field, clickCount: 2);
            Assert.True(field.isFocused);
            // The newline ends the edit: submit receives the text before it, and the return-focus
            // script leaves nothing selected.
            Input.TypeText("take 1\n");
            PlayerLoop.Tick();

            Assert.Equal("take 1", submitted);
            Assert.False(field.isFocused);
            Assert.Null(system.currentSelectedGameObject);
        }

        [Fact]
        public void Image_animation_cycles_textures_while_enabled_and_stops_when_disabled()
        {
            var textures = new List<Texture> { new Texture2D(1, 1), new Texture2D(2, 2), new Texture2D(3, 3) };
            // Textures of three sizes keep the entries distinct for Assert.Same, with one second
            // between frames; right after creation the image already shows the second texture.
            var animation = Create<MultipleImagesAnimationController>(a => { Set(a, "animationTextures", textures); Set(a, "timeBetweenFrames", 1); });
            var raw = animation.GetComponentInChildren<RawImage>();
            Assert.Same(textures[1], raw.texture);

            // At 0.5 s a frame, 2 frames make one second, one step on to textures[2]; after
            // disabling, 4 frames (2 s) change nothing.
            PlayerLoop.FrameSeconds = 0.5f;
            try
            {
                PlayerLoop.RunFrames(2);
                Assert.Same(textures[2], raw.texture);
                animation.enabled = false;
                PlayerLoop.RunFrames(4);
                Assert.Same(textures[2], raw.texture);
            }
            finally { PlayerLoop.FrameSeconds = 1f / 60f; }
        }

        [Fact]
        public void Hovering_shows_the_hover_objects_until_the_pointer_leaves_or_clicks()
        {
            var icon = new GameObject("icon");
            // hoveringObjects is a public field set directly, and the icon starts hidden.
            var hover = Create<HoveringEnableDisable>(h => h.hoveringObjects = new[] { icon });
            Assert.False(icon.activeSelf);
            var data = new PointerEventData(null);

            foreach (var h in Handlers<IPointerEnterHandler>(hover)) h.OnPointerEnter(data);
            Assert.True(icon.activeSelf);
            // A click hides the icon even though the pointer has not left.
            Click(hover);
            Assert.False(icon.activeSelf);
            // With SetEnabled(false), the next pointer enter still shows the icon, and the test
            // expects exactly that.
            hover.SetEnabled(false);
            foreach (var h in Handlers<IPointerEnterHandler>(hover)) h.OnPointerEnter(data);
            Assert.True(icon.activeSelf);
            UnityEngine.Object.DestroyImmediate(icon);
        }
    }
}
