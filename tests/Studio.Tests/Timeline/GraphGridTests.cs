/*
 * Checks the values the graph and timeline grid materials receive, read back from their properties
 * after frames run. In the graph case the offset is the shown start divided by the shown span, and
 * the scale is the span itself. A pan therefore shows up as changed offsets, and a height zoom
 * also as a smaller height scale. The texture is the draw area in pixels at the scaler's factor.
 * The timeline case reads the seconds spacing and grid width before and after a zoom-in shortcut.
 */
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;
using Studio.Scripts.Jalvorix.UI;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.Views.GraphView.ComputeShaders;
using Studio2.Scripts.Views.GraphView.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Timeline
{
    /// <summary>The graph's grid is painted by a shader, which the renderer stand-in does not run: these check what the grid hands it.</summary>
    public class GraphGridTests : TimelineTestBase
    {
        /// <summary>
        /// The grid shader's offset and scale property names, used as they stand.
        /// </summary>
        const string Offset = "Vector2_4aceac896a684a0d8059b7e069d0a47b", Scale = "Vector2_05bb08af765a4b7880a16d4a7373ba05";

        [Fact]
        public async Task The_grid_shader_gets_the_shown_time_and_height_span_and_offsets_and_follows_a_pan_and_a_height_zoom()
        {
            await OpenScene(() => View.Create<UIScaler>().scaleFactor.Value = 2f);
            // The interaction area and the grid draw are both 200 x 100, at a scale factor of 2.
            var graph = Built<GraphInteractionsController>(g => ((RectTransform)g.transform).sizeDelta = new Vector2(200, 100));
            var grid = Built<GraphAxisX>(a =>
            {
                var draw = a.GetComponentInChildren<GridDraw>(true);
                Scene.Set(draw, "computePaint", new Material(Shader.Find("Graph/Grid")));
                Scene.Set(draw, "isZoomable", true);
                ((RectTransform)draw.transform).sizeDelta = new Vector2(200, 100);
            }).GetComponentInChildren<RawImage>();
            PlayerLoop.Tick();
            (float, float, float, float) Shown() => (grid.material.GetVector(Offset).x, grid.material.GetVector(Offset).y, grid.material.GetVector(Scale).x, grid.material.GetVector(Scale).y);
            // The offset y is the height start over the span: -2 / 4 = -0.5.
            Assert.Equal((0f, -0.5f, 10f, 4f), Shown()); // 0-10 s, -2..2: zero half-way up
            // 200 x 100 at factor 2 gives a 400 x 200 texture.
            Assert.Equal((400, 200), (grid.texture.width, grid.texture.height));

            // At factor 2, 20 px is 10 of the 200 px width, or 0.5 s, and 25 px is 12.5 of 100 px,
            // or 0.5 in height. Dragging left moves time later and dragging up moves the height
            // range down.
            var pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Middle, delta = new Vector2(-20, 25) };
            graph.OnBeginDrag(pointer);
            graph.OnDrag(pointer);
            graph.OnEndDrag(pointer);
            PlayerLoop.Tick();
            // 0.5 / 10 = 0.05 and -2.5 / 4 = -0.625.
            Assert.Equal((0.05f, -0.625f, 10f, 4f), Shown(), new Near()); // 0.5-10.5 s, -2.5..1.5
            // One notch up scales the height span by 0.8 about its middle, -0.5: 4 becomes 3.2,
            // giving -2.1..1.1, and time is left alone.
            graph.OnScroll(new PointerEventData(EventSystem.current) { scrollDelta = new Vector2(0, 1) });
            PlayerLoop.Tick();

            // -2.1 / 3.2 = -0.65625.
            Assert.Equal((0.05f, -0.65625f, 10f, 3.2f), Shown(), new Near()); // -2.1..1.1
        }

        [Fact]
        public async Task The_timeline_s_grid_shader_gets_the_seconds_line_spacing_and_the_grid_width_and_zooming_in_widens_both()
        {
            LacsTimelineView timeline = null;
            await RecordTake(() => timeline = Timeline());
            var grid = Scene.Get<Material>(timeline.GetComponentInChildren<TimelineGridDrawHelper>(), "timelineMaterial");
            PlayerLoop.RunFrames(2);
            // 600 is three times 200.
            Assert.Equal((200f, 600f), (grid.GetFloat("pixelsPerSecond"), grid.GetFloat("width"))); // a line a second over 400 pixels and a second more

            // Loads the Windows preset and makes the scene canvas the main one, so the Equals key
            // press is taken as the timeline's zoom-in shortcut.
            ShortcutsManager.instance.SetShortcutsPreset(Studio.Tests.Managers.ShippedAssetTests.Preset("Windows"));
            StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Scene);
            Press(UnityEngine.InputSystem.Key.Equals);
            PlayerLoop.RunFrames(2);

            Assert.True(grid.GetFloat("pixelsPerSecond") > 200f);
            // After the zoom the width stays three times the spacing, to three decimal places.
            Assert.Equal(3 * grid.GetFloat("pixelsPerSecond"), grid.GetFloat("width"), 3);
        }

        /// <summary>
        /// Sums the four absolute differences and needs the total under 1e-4.
        /// </summary>
        class Near : System.Collections.Generic.IEqualityComparer<(float, float, float, float)>
        {
            public bool Equals((float, float, float, float) a, (float, float, float, float) b) =>
                System.Math.Abs(a.Item1 - b.Item1) + System.Math.Abs(a.Item2 - b.Item2) + System.Math.Abs(a.Item3 - b.Item3) + System.Math.Abs(a.Item4 - b.Item4) < 1e-4;
            public int GetHashCode((float, float, float, float) a) => 0;
        }
    }
}
