/*
 * Builds the full graph panel over a recorded take. Its interaction area and a key delete handler
 * are wired to the panel's own elements manager. The tests check the key points the graph shows
 * after double clicks, Delete presses and the key visibility toggle. PlottedCurve must run first
 * in each test: it opens the take's layer, plots its one curve and optionally shows keys, ticking
 * after each step so the UI rebuilds. The take's curve has keys at (0 s, 0) and (2 s, 1).
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.GraphView.UI;
using Assets.Studio2.Scripts.Views.GraphView.UI.GraphViewMainPanel;
using Entities.Animation.AnimXCurves;
using Studio2.Scripts.Views.GraphView.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class GraphKeyPointTests : TimelineTestBase
    {
        /// <summary>
        /// Both fields are set by PlottedCurve and read by the tests after it returns.
        /// </summary>
        GraphPanel panel;
        GraphInteractionsController area;

        /// <summary>The graph panel over the active take (its key deleter and 200x100 graph area, 0-10 s by -2..2, as in its prefab), the take's one curve plotted.</summary>
        async Task<GraphInterfaceEntry> PlottedCurve(bool showKeys = true)
        {
            await RecordTake(() =>
            {
                panel = Built<GraphPanel>(p =>
                {
                    var curveRow = p.GetComponentInChildren<GraphViewCurveEntry>(true);
                    var values = curveRow.GetComponentInChildren<CurveSingleValueEntryManager>(true);
                    // Destroys the curve entry the value list refers to and points the list at the
                    // panel's curve row instead.
                    Object.DestroyImmediate(Scene.Get<GraphViewCurveEntry>(values, "curveEntry").gameObject);
                    Scene.Set(values, "curveEntry", curveRow);
                    var graph = p.GetComponentInChildren<GraphInterfaceEntry>(true);
                    Scene.Set(graph, "graphKeyContainer", Scene.Get<GraphKeysManager>(graph, "graphKeysManager").gameObject); // the keys' parent
                    var keyPoint = p.GetComponentInChildren<GraphKeyEntry>(true);
                    Scene.Set(keyPoint, "ui", new GraphKeyEntry.UI());
                    // The key point template gets its UI holder and a drag controller before the
                    // panel clones it.
                    keyPoint.gameObject.AddComponent<GraphKeyDragController>();
                });
                var graphs = Scene.Get<GraphElementsManager>(panel, "graphElementsManager");
                // The Delete key is handled by this component, which acts on the panel's elements
                // manager.
                View.Create<GraphKeyDeleteHandler>(h => Scene.Set(h, "graphElementsManager", graphs));
                area = Built<GraphInteractionsController>(g =>
                {
                    ((RectTransform)g.transform).sizeDelta = new Vector2(200, 100);
                    // The area's own elements manager is replaced by the panel's, so clicks in the
                    // area edit the plotted graph.
                    Object.DestroyImmediate(Scene.Get<GraphElementsManager>(g, "elementsManager").gameObject);
                    Scene.Set(g, "elementsManager", graphs);
                });
            });
            var layer = panel.GetComponentInChildren<GraphViewTopLevelEntry>();
            // Opening the layer shows its curve rows; the row's toggle then plots the curve's
            // graph.
            layer.ToggleOpenClosedState();
            PlayerLoop.Tick();
            layer.GetComponentInChildren<GraphViewCurveEntry>().ToggleGraphVisiblity();
            PlayerLoop.Tick();
            if (showKeys) panel.ToggleKeyVisibility();
            PlayerLoop.Tick();
            return panel.GetComponentInChildren<GraphInterfaceEntry>();
        }

        /// <summary>The shown key points, by time.</summary>
        static (float, float)[] Points(GraphInterfaceEntry graph) => graph.GetComponentsInChildren<GraphKeyEntry>()
            .Select(k => (k.value.keyInfo.time.GetSeconds(), k.value.keyInfo.value)).OrderBy(p => p.Item1).ToArray();

        [Fact]
        public async Task The_plotted_curve_shows_a_point_per_key_and_a_double_clicked_key_gets_its_point()
        {
            var graph = await PlottedCurve();
            Assert.Equal(new[] { (0f, 0f), (2f, 1f) }, Points(graph));

            var click = area.GetComponentInChildren<Studio2.Scripts.UI.MouseBehaviours.DoubleClickUIBehaviour>();
            // (100, 75) from the area's origin is 100 of 200 px over 0-10 s, or 5 s, and -2 + 75 x
            // 0.04 = 1 in height.
            var pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = (Vector2)area.transform.position + new Vector2(100, 75) };
            click.OnPointerClick(pointer);
            click.OnPointerClick(pointer);
            // The points are read only after 30 frames.
            PlayerLoop.RunFrames(30);

            Assert.Equal(new[] { (0f, 0f), (2f, 1f), (5f, 1f) }, Points(graph));
        }

        /// <summary>
        /// Holds Delete for one tick and releases it on the next, so a later call presses it
        /// afresh.
        /// </summary>
        static void PressDelete()
        {
            Input.SetKey(KeyCode.Delete, true);
            PlayerLoop.Tick();
            Input.SetKey(KeyCode.Delete, false);
            PlayerLoop.Tick();
        }

        [Fact]
        public async Task Clicking_a_key_and_pressing_Delete_takes_it_out_of_the_curve_and_the_graph()
        {
            var graph = await PlottedCurve();
            var curve = (FloatCurve)graph.value.curve;

            // With no key selected, the press deletes nothing.
            PressDelete(); // nothing selected yet
            Assert.Equal(2, curve.keyCount);

            // Selects the key at 0 s. After the delete, the remaining key is index 0, at 2 s.
            Scene.Click(graph.GetComponentsInChildren<GraphKeyEntry>().Single(k => k.value.keyInfo.value == 0f));
            PressDelete();

            Assert.Equal((1, 2f), (curve.keyCount, curve.GetKeyTime(0).GetSeconds()));
            Assert.Equal(new[] { (2f, 1f) }, Points(graph));
        }

        [Fact]
        public async Task Keys_start_hidden_and_the_panel_s_toggle_shows_and_hides_the_points()
        {
            var graph = await PlottedCurve(showKeys: false);
            Assert.Empty(Points(graph));
            Assert.False(panel.HasVisibleKeys);

            // Each toggle flips key visibility, and the points change only after a tick.
            panel.ToggleKeyVisibility();
            PlayerLoop.Tick();
            Assert.Equal(2, Points(graph).Length);
            panel.ToggleKeyVisibility();
            PlayerLoop.Tick();
            Assert.Empty(Points(graph));
        }
    }
}
