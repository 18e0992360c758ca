/*
 * Checks view logic that needs little or no scene. This covers coil-sphere callbacks, column
 * painting's texture checks, a list mirrored from an event list, a handle's emission highlight and
 * the throttled resolution readout. Most checks call the logic directly and gather its callbacks
 * or read its state.
 */
using System.Collections.Generic;
using Entities.Abstractions.Generics;
using Studio.Tests.Support;
using Studio2.Scripts.Models;
using Studio2.Scripts.Views.Entities3DView;
using Studio2.Scripts.TemporaryScripts;
using Studio2.Scripts.Views.GraphView.ComputeShaders;
using TMPro;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Unity
{
    public class ViewLogicTests : UnityScene
    {
        [Fact]
        public void Inner_coil_sphere_fades_in_near_the_coil_and_turns_red_inside_its_radius()
        {
            var fades = new List<float>(); var shown = new List<bool>(); var red = new List<bool>();
            // The three callbacks feed lists: over the three calls the fade goes 0.5, 1, 0, and
            // shown and red each receive true then false.
            var sphere = new InnerCoilSphereLogic(1f, 2f, 0.5f, fades.Add, shown.Add, red.Add);

            sphere.ApplyMinimumDistanceToShader(2.25f);
            sphere.ApplyMinimumDistanceToShader(1.2f);
            sphere.ForceHideInnerSphere();

            Assert.Equal(new[] { 0.5f, 1f, 0f }, fades);
            Assert.Equal(new[] { true, false }, shown);
            Assert.Equal(new[] { true, false }, red);
        }

        [Fact]
        public void Column_painting_needs_a_writable_texture_one_column_per_pixel_wide()
        {
            var painter = new DrawingColumnsCompute();
            painter.shader = new ComputeShader();
            var colors = new[] { Color.white, Color.black };
            var heights = new[] { 0.5f, 1f };
            var keys = new[] { false, true };

            // A texture without enableRandomWrite, and one 3 wide for two columns, both throw
            // UnityException; width 2 with random write passes.
            Assert.Throws<UnityException>(() => painter.PaintColumnTexture(new RenderTexture(2, 4, 0), colors, heights, keys, Color.grey, Color.yellow, true, 0, 0));
            Assert.Throws<UnityException>(() => painter.PaintColumnTexture(new RenderTexture(3, 4, 0) { enableRandomWrite = true }, colors, heights, keys, Color.grey, Color.yellow, true, 0, 0));
            painter.PaintColumnTexture(new RenderTexture(2, 4, 0) { enableRandomWrite = true }, colors, heights, keys, Color.grey, Color.yellow, true, 0, 0);
        }

        [Fact]
        public void Linked_list_mirrors_its_source_until_unlinked()
        {
            // The mirror links after "a" is already in the source. Add b gives a,b; insert c at 0
            // gives c,a,b; remove at 1 gives c,b, which the mirror must match.
            var source = new EventList<string> { "a" };
            var mirror = new LinkedEventList<string>();
            mirror.LinkTo(source);
            source.Add("b");
            source.Insert(0, "c");
            source.RemoveAt(1);
            Assert.Equal(new[] { "c", "b" }, mirror);

            // After unlinking, the mirror is empty and later source edits no longer reach it.
            mirror.UnLinkAndClear();
            source.Add("d");
            Assert.Empty(mirror);
        }
    
        [Fact]
        public void Gizmo_handle_highlight_sets_the_emission_colour_of_its_renderer_and_clears_it()
        {
            // The MeshRenderer is added while wiring, and the test reads it back through
            // handle.meshRenderer.
            var handle = Create<HandleHighLighter>(h => { h.gameObject.AddComponent<MeshRenderer>(); h.hightlightColor = Color.yellow; });
            var seen = new MaterialPropertyBlock();

            handle.StartHighlight();
            handle.meshRenderer.GetPropertyBlock(seen);
            Assert.Equal(Color.yellow, seen.GetColor("_EmissionColor"));
            handle.StopHighlight();
            handle.meshRenderer.GetPropertyBlock(seen);
            // After StopHighlight, the block's _EmissionColor reads as the default all-zero
            // colour.
            Assert.Equal(default, seen.GetColor("_EmissionColor"));
            Assert.False(handle._isHighlighted);
        }

        [Fact]
        public void Resolution_tool_shows_the_screen_size_when_resized_at_most_every_half_second()
        {
            var tool = Create<TestUpdateResolution>();
            var text = tool.GetComponentInChildren<TextMeshProUGUI>();
            var rect = (RectTransform)tool.transform;

            // A resize made before 40 frames have run leaves the text empty. 40 frames at 1/60 s
            // (about 0.67 s) pass the half-second limit, so the next resize shows the screen size.
            rect.sizeDelta = new Vector2(640, 480);
            Assert.Equal("", text.text);
            PlayerLoop.RunFrames(40);
            Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
            rect.sizeDelta = new Vector2(1280, 720);
            Assert.Equal("Resolution: 1280x720", text.text);
            Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);
        }
    }
}
