/*
 * Checks ObjectHighlighter against a StudioColorManager whose theme maps SignalYellow500 to
 * yellow. Entering the pointer sets the renderer material's _BaseColor to yellow and marks the
 * object highlighted, and leaving restores the original grey. A highlighter with setOnMouseHover
 * off does not become highlighted at all.
 */
using Studio.Tests.Support;
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Studio.Tests.Managers
{
    /// <summary>An object under the pointer takes the theme's highlight colour and gets its own back when the pointer leaves.</summary>
    public class ObjectHighlightTests : UnityScene
    {
        /// <summary>
        /// Each highlighter gets a MeshRenderer with one material that starts grey, so the restored
        /// colour can be told apart from the highlight; onHover goes into setOnMouseHover.
        /// </summary>
        ObjectHighlighter Highlighter(bool onHover) => Create<ObjectHighlighter>(h =>
        {
            var material = new Material((Shader)null);
            material.SetColor("_BaseColor", Color.grey);
            h.gameObject.AddComponent<MeshRenderer>().materials = new[] { material };
            Set(h, "setOnMouseHover", onHover);
        });

        [Fact]
        public void Hovering_an_object_colours_it_with_the_themes_highlight_and_leaving_restores_its_colour_unless_it_ignores_hovering()
        {
            var theme = ScriptableObject.CreateInstance<ColorTheme>();
            // The theme holds only these two tags, and the expected highlight is SignalYellow500's
            // yellow.
            Set(theme, "studioColors", new SerializedDictionary<StudioColorTags, Color> { [StudioColorTags.ColorNotFound] = Color.magenta, [StudioColorTags.SignalYellow500] = Color.yellow });
            Create<StudioColorManager>(m => Set(m, "_config", new StudioColorManager.StudioColorManagerConfig { currentTheme = theme }));
            var hovered = Highlighter(true);
            // This material is kept and read after each pointer event, so the highlighter's colour
            // changes must land on this same instance.
            var material = hovered.GetComponent<Renderer>().materials[0];

            hovered.OnPointerEnter(new PointerEventData(EventSystem.current));
            Assert.Equal((Color.yellow, true), (material.GetColor("_BaseColor"), hovered.IsHighlighted));
            hovered.OnPointerExit(new PointerEventData(EventSystem.current));
            Assert.Equal((Color.grey, false), (material.GetColor("_BaseColor"), hovered.IsHighlighted));

            var fixedColour = Highlighter(false);
            fixedColour.OnPointerEnter(new PointerEventData(EventSystem.current));
            Assert.False(fixedColour.IsHighlighted);
        }
    }
}
