/*
 * Drives the graph panel's curve browser over a recorded take. PanelOverTake builds the panel
 * while the take is recorded and points two of its references where the panel expects them. The
 * first fact opens the take's layer row, plots its one curve, and removes the plot from the value
 * row. The second adds a graph interactions controller that shares the panel's elements manager
 * and keys the plotted curve by double-clicking. Each toggle is followed by a tick, so the rows
 * and plotted entries are rebuilt before they are read.
 */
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
        GraphPanel panel;

        /// <summary>The graph panel as its prefab holds it, over the active take.</summary>
        Task PanelOverTake(System.Action beforeOpening = null) => RecordTake(() =>
        {
            // The value manager's curveEntry is pointed at the row that contains it, and the key
            // entry gets a fresh UI object.
            panel = Built<GraphPanel>(p =>
            {
                var curveRow = p.GetComponentInChildren<GraphViewCurveEntry>(true);
                var values = curveRow.GetComponentInChildren<CurveSingleValueEntryManager>(true);
                Object.DestroyImmediate(Scene.Get<GraphViewCurveEntry>(values, "curveEntry").gameObject); // the row it lies in, not one of its own
                Scene.Set(values, "curveEntry", curveRow);
                Scene.Set(p.GetComponentInChildren<GraphKeyEntry>(true), "ui", new GraphKeyEntry.UI());
            });
            // beforeOpening runs after the panel is built, inside the same callback, so anything
            // it builds can refer to the panel.
            beforeOpening?.Invoke();
        });

        [Fact]
        public async Task The_active_take_lists_its_layer_s_curves_ticking_one_plots_it_and_unticking_its_value_row_takes_it_off()
        {
            await PanelOverTake();
            var layer = Assert.Single(panel.GetComponentsInChildren<GraphViewTopLevelEntry>());
            // The layer row starts closed and lists its curves only after it is opened and the
            // loop ticks.
            Assert.False(layer.IsCurvesContainerOpen);
            layer.ToggleOpenClosedState();
            PlayerLoop.Tick();
            Assert.True(layer.IsCurvesContainerOpen);
            var curve = Assert.Single(layer.GetComponentsInChildren<GraphViewCurveEntry>());
            // The take's one curve is the X of a local position, named by its path.
            Assert.EndsWith("/localPosition.x", curve.GraphName);
            var value = Assert.Single(curve.GetComponentsInChildren<GraphPanelCurveSingleValueEntry>());
            Assert.False(value.VisibleGraph);

            curve.ToggleGraphVisiblity();
            PlayerLoop.Tick();
            // The plotted entry must hold the very curve object of the take's layer action, not a
            // copy.
            Assert.Same(((Entities.Animation.Actions.TimeAction)Take.GetClips().Single().GetLayers().Single().action).fCurves.GetAllCurves().Single(),
                Assert.Single(panel.GetComponentsInChildren<GraphInterfaceEntry>()).value.curve);
            Assert.True(value.VisibleGraph);
            // Unticking from the value row removes the plot as well as clearing the row's own
            // flag.
            value.ToggleGraphVisibility();
            PlayerLoop.Tick();

            Assert.Empty(panel.GetComponentsInChildren<GraphInterfaceEntry>());
            Assert.False(value.VisibleGraph);
        }

        [Fact]
        public async Task Double_clicking_by_the_plotted_curve_keys_it_where_clicked_but_not_again_on_that_key()
        {
            GraphInteractionsController graph = null;
            await PanelOverTake(() => graph = Built<GraphInteractionsController>(g =>
            {
                ((RectTransform)g.transform).sizeDelta = new Vector2(200, 100); // 0-10 s, -2..2
                Object.DestroyImmediate(Scene.Get<GraphElementsManager>(g, "elementsManager").gameObject); // the panel's graphs
                // The controller now acts on the graphs the panel plots.
                Scene.Set(g, "elementsManager", Scene.Get<GraphElementsManager>(panel, "graphElementsManager"));
            }));
            var layer = panel.GetComponentInChildren<GraphViewTopLevelEntry>();
            layer.ToggleOpenClosedState();
            PlayerLoop.Tick();
            layer.GetComponentInChildren<GraphViewCurveEntry>().ToggleGraphVisiblity();
            PlayerLoop.Tick();
            // The cast throws unless the plotted curve is a FloatCurve, whose keys are read below.
            var curve = (Entities.Animation.AnimXCurves.FloatCurve)panel.GetComponentInChildren<GraphInterfaceEntry>().value.curve;
            var click = graph.GetComponentInChildren<Studio2.Scripts.UI.MouseBehaviours.DoubleClickUIBehaviour>();
            var pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)
                { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left, position = (Vector2)graph.transform.position + new Vector2(100, 75) };
            void DoubleClick()
            {
                click.OnPointerClick(pointer);
                click.OnPointerClick(pointer);
                // Each pair of clicks is followed by 30 frames before anything is checked.
                PlayerLoop.RunFrames(30);
            }

            DoubleClick();
            // The new key is the third, at index 2, at 5 s with value 1.
            Assert.Equal((3, 5.0, 1f), (curve.keyCount, curve.GetKeyTime(2).GetSeconds(), curve.GetKeyValue(2)));
            DoubleClick();

            // The second double click lands on that key, so the count stays at 3.
            Assert.Equal(3, curve.keyCount);
        }
    }
}
