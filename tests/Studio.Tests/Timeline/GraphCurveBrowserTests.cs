using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.GraphView.UI;
using Studio2.Scripts.Views.GraphView.UI;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class GraphCurveBrowserTests : TimelineTestBase
    {
        [Fact]
        public async Task The_active_take_lists_its_layer_s_curves_ticking_one_plots_it_and_unticking_its_value_row_takes_it_off()
        {
            GraphPanel panel = null;
            await RecordTake(() => panel = Built<GraphPanel>(p =>
            {
                var curveRow = p.GetComponentInChildren<GraphViewCurveEntry>(true);
                var values = curveRow.GetComponentInChildren<CurveSingleValueEntryManager>(true);
                Object.DestroyImmediate(Scene.Get<GraphViewCurveEntry>(values, "curveEntry").gameObject); // the row it lies in, not one of its own
                Scene.Set(values, "curveEntry", curveRow);
            }));
            var layer = Assert.Single(panel.GetComponentsInChildren<GraphViewTopLevelEntry>());
            Assert.False(layer.IsCurvesContainerOpen);
            layer.ToggleOpenClosedState();
            PlayerLoop.Tick();
            Assert.True(layer.IsCurvesContainerOpen);
            var curve = Assert.Single(layer.GetComponentsInChildren<GraphViewCurveEntry>());
            Assert.EndsWith("/localPosition.x", curve.GraphName);
            var value = Assert.Single(curve.GetComponentsInChildren<GraphPanelCurveSingleValueEntry>());
            Assert.False(value.VisibleGraph);

            curve.ToggleGraphVisiblity();
            PlayerLoop.Tick();
            Assert.Same(((Entities.Animation.Actions.TimeAction)Take.GetClips().Single().GetLayers().Single().action).fCurves.GetAllCurves().Single(),
                Assert.Single(panel.GetComponentsInChildren<GraphInterfaceEntry>()).value.curve);
            Assert.True(value.VisibleGraph);
            value.ToggleGraphVisibility();
            PlayerLoop.Tick();

            Assert.Empty(panel.GetComponentsInChildren<GraphInterfaceEntry>());
            Assert.False(value.VisibleGraph);
        }
    }
}
