/*
 * Pans and zooms the graph through its interaction area and checks the graph settings range and
 * the curve drawer's zoom span. At scale 1 over a 200 x 100 area, a middle drag of (-20, 25) moves
 * time 20 / 200 x 10 = 1 s later and height 25 / 100 x 4 = 1 down. The settings change at once,
 * while the drawer follows only after a tick.
 */
using System.Threading.Tasks;
using Studio.Scripts.Jalvorix.UI;
using Studio2.Scripts.Views.GraphView.ComputeShaders;
using Studio2.Scripts.Views.GraphView.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class GraphPanZoomTests : TimelineTestBase
    {
        [Fact]
        public async Task Middle_dragging_the_graph_pans_time_and_height_scrolling_zooms_height_and_a_left_drag_does_not_pan()
        {
            await OpenScene(() => View.Create<UIScaler>().scaleFactor.Value = 1f);
            var settings = StudioUIManager.config.graphSettings; // 0-10 s, -2..2
            var graph = Built<GraphInteractionsController>(g => ((RectTransform)g.transform).sizeDelta = new Vector2(200, 100));
            var drawer = View.Create<GraphCurvesDrawer>(d => { Scene.Set(d, "isZoomable", true); ((RectTransform)d.transform).sizeDelta = new Vector2(200, 100); });
            drawer.SetBrush(new RelativeBrushZeroX());
            PlayerLoop.Tick();

            var pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Middle, delta = new Vector2(-20, 25) };
            graph.OnBeginDrag(pointer);
            graph.OnDrag(pointer);
            graph.OnEndDrag(pointer);
            Assert.Equal((1f, 11f, -3f, 1f), (settings.minTime.Value, settings.maxTime.Value, settings.minHeight.Value, settings.maxHeight.Value));
            PlayerLoop.Tick();
            Assert.Equal((1f, 11f), (drawer.horizontalZoomStart, drawer.horizontalZoomEnd));
            graph.OnScroll(new PointerEventData(EventSystem.current) { scrollDelta = new Vector2(0, 1) });
            // Height -3..1 has its middle at -1, and the span 4 x 0.8 is 3.2, giving -2.6..0.6.
            Assert.Equal((-2.6f, 0.6f), (settings.minHeight.Value, settings.maxHeight.Value), new Near());

            // The same drag with the left button leaves the time range where it was.
            pointer.button = PointerEventData.InputButton.Left;
            graph.OnBeginDrag(pointer);
            graph.OnDrag(pointer);
            graph.OnEndDrag(pointer);
            Assert.Equal(1f, settings.minTime.Value);
        }

        class Near : System.Collections.Generic.IEqualityComparer<(float, float)>
        {
            public bool Equals((float, float) a, (float, float) b) => System.Math.Abs(a.Item1 - b.Item1) < 1e-4 && System.Math.Abs(a.Item2 - b.Item2) < 1e-4;
            public int GetHashCode((float, float) a) => 0;
        }
    }
}
