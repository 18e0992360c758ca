/*
 * Builds a flex-rows layout holding five fixed-size child chips and writes its private row height,
 * spacing and single-line fields by name. It then ticks the player loop once so the layout runs
 * before its height and the chips' active states are read. Each layout is built twice, once
 * wrapping and once kept to a single line.
 */
using System.Linq;
using Studio.Tests.Support;
using Studio2.Scripts.Views.LibraryView;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Dashboard
{
    public class FilterChipsTests : UnityScene
    {
        /// <summary>A 200 wide row of five 60 wide filter chips, 10 apart, rows 20 high.</summary>
        FlexRowsLayout Chips(bool singleLine) => Create<FlexRowsLayout>(l =>
        {
            l.gameObject.AddComponent<LayoutElement>();
            ((RectTransform)l.transform).sizeDelta = new Vector2(200, 20);
            // The layout's fields are private, so they are written by their names through Set.
            foreach (var (f, v) in new[] { ("rowHeight", 20), ("horizontalSpacing", 10) }) Set(l, f, v);
            Set(l, "showOnlySingleLine", singleLine);
            for (int i = 0; i < 5; i++)
                ((RectTransform)new GameObject("chip" + i, typeof(RectTransform)).transform).SetParent(l.transform, false);
            // Sizes are set after parenting: enumerating the layout's transform yields only its
            // children, which are the five chips.
            foreach (RectTransform chip in l.transform) chip.sizeDelta = new Vector2(60, 20);
        });

        [Fact]
        public void Filter_chips_wrap_into_rows_that_grow_the_bar_or_keep_to_one_line_hiding_the_overflow()
        {
            var rows = Chips(false);
            // The layout is only expected to have run after one player-loop tick, so each check
            // follows a tick.
            PlayerLoop.Tick();
            Assert.Equal(40, rows.GetComponent<LayoutElement>().minHeight); // two chips fill the first row, the other three the second
            Assert.True(rows.transform.Cast<Transform>().All(c => c.gameObject.activeSelf));

            var line = Chips(true);
            PlayerLoop.Tick();
            // With one line kept, the chips past the first row are deactivated rather than
            // removed, and the height stays at one row of 20.
            Assert.Equal(new[] { true, true, false, false, false }, line.transform.Cast<Transform>().Select(c => c.gameObject.activeSelf));
            Assert.Equal(20, line.GetComponent<LayoutElement>().minHeight);
        }
    }
}
