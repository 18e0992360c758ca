/*
 * Tests four UI layout components inside a Unity scene harness: a height toggler that cycles
 * through variants, a parent that sizes itself to its child count, a rect-change event, and zoom
 * handles for a horizontal timeline. Each test builds a component with Create, sometimes setting a
 * private field through Set. It then calls public methods and asserts on RectTransform sizes,
 * active states, slider values or scroll positions.
 */
using System.Collections.Generic;
using Assets.Studio2.Scripts.UI;
using Studio.Tests.Support;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Unity
{
    public class LayoutTests : UnityScene
    {
        [Fact]
        public void Height_toggler_steps_through_its_variants_and_hides_the_target_when_collapsed()
        {
            var variants = new List<HeightVariant> { new HeightVariant("small", 40, false), new HeightVariant("big", 200, false), new HeightVariant("closed", 0, true) };
            var toggler = Create<ElementHeightToggler>(t => Set(t, "heightVariants", variants));
            var target = (RectTransform)toggler.transform.Find("targetRectTransform");
            // After creation the target is expected at 200, the height of the "big" variant rather
            // than the first-listed "small".
            Assert.Equal(200, target.sizeDelta.y);

            // One toggle moves from "big" to "closed", and that variant's true flag should
            // deactivate the target.
            toggler.ToggleHeight();
            Assert.False(target.gameObject.activeSelf);
            toggler.SetVariantHeight("small", 60);
            // The next toggle wraps round to "small", which must now use the 60 set above instead
            // of 40.
            toggler.ToggleHeight();
            Assert.True(target.gameObject.activeSelf);
            Assert.Equal(60, target.sizeDelta.y);
        }


        [Fact]
        public void Parent_height_follows_the_number_of_children_up_to_the_maximum()
        {
            var manager = Create<DynamicParentHeightManager>(m => { m.maxChildrenToShow = 3; m.childHeight = 32; m.extraHeight = 8; });
            Assert.Equal(8, manager.container.sizeDelta.y);
            // Five children exceed the limit of 3, so the expected height is capped at 3 * 32 + 8
            // = 104.
            for (int i = 0; i < 5; i++) new GameObject("row", typeof(RectTransform)).transform.SetParent(manager.childrenParent, false);

            manager.UpdateScrollerHeightAfterEndOfFrame();
            // The update is deferred, so the height stays at 8 until the player loop advances a
            // frame.
            Assert.Equal(8, manager.container.sizeDelta.y);
            PlayerLoop.Tick();
            Assert.Equal(3 * 32 + 8, manager.container.sizeDelta.y);
        }

        [Fact]
        public void Rect_transform_resize_raises_the_behaviours_change_event()
        {
            var behaviour = Create<UIBehaviourWithEvent>();
            int changes = 0;
            behaviour.onRectTransformChanged += (_, _) => changes++;

            ((RectTransform)behaviour.transform).sizeDelta = new Vector2(300, 20);
            ((RectTransform)behaviour.transform).sizeDelta = new Vector2(300, 20);

            // The second assignment repeats the same size, so only the first one should count as a
            // change.
            Assert.Equal(1, changes);
        }
    
        [Fact]
        public void Zoom_handles_widen_the_timeline_content_and_scroll_to_the_visible_part()
        {
            var scroll = new GameObject("timeline", typeof(RectTransform)).AddComponent<ScrollRect>();
            scroll.viewport = (RectTransform)scroll.transform;
            scroll.viewport.sizeDelta = new Vector2(500, 100);
            scroll.content = (RectTransform)new GameObject("content", typeof(RectTransform)).transform;
            scroll.content.SetParent(scroll.viewport, false);
            var zoom = Create<ScrollBarZoomHandlesController>(z => Set(z, "scrollRectsHorizontal", new[] { scroll }));
            float width = 0;
            zoom.onContentWidthChanged += (_, w) => width = w;
            zoom.Init();
            // Before any zooming, Init reports a content width equal to the 500-wide viewport.
            Assert.Equal(500, width);

            zoom.SetMaxHandle(0.5f);
            zoom.SetMinHandle(0.25f);

            // The handles span 0.25 to 0.5, a quarter of the range, so the content grows to 500 /
            // 0.25 = 2000.
            Assert.Equal(2000, scroll.content.sizeDelta.x);
            Assert.Equal(0.25f, zoom.ZoomLevelPercentage);
            // The min handle of 0.25 divided by the scrollable remainder of 1 - 0.25 gives 1/3.
            Assert.Equal(1f / 3, scroll.horizontalNormalizedPosition, 3);
            Assert.Equal(0.5f, zoom.transform.Find("maxSlider").GetComponent<Slider>().value);

            zoom.transform.Find("scrollBar").GetComponent<Scrollbar>().size = 0.25f;
            zoom.HandleScrollBarMoved(1f); // the scrollbar dragged fully to the right
            // A bar of size 0.25 at the far right shows 0.75 to 1, which moves the max handle to
            // 1.
            Assert.Equal(1f, zoom.transform.Find("maxSlider").GetComponent<Slider>().value);
            Assert.Equal(1f, scroll.horizontalNormalizedPosition, 3);
            // The timeline was built directly rather than through Create, so it is destroyed here.
            Object.DestroyImmediate(scroll.gameObject);
        }
    }
}
