/*
 * Tests canvas sort order, UI scaling, theme colouring and MultiImageButton tinting. NewCanvas
 * tags a canvas with a placement layer. Theme builds a ColorTheme and fills its private
 * dictionaries by reflection. In that theme, palette maps palette tags to colours and the UI map
 * points UI tags at palette tags. SelectedBackgroundHover is left unmapped so the not-found colour
 * can be tested. Tests that change static state, such as the order controller, Screen.height, the
 * scaler instance or player prefs, set it back before they finish.
 */
using System.Collections.Generic;
using Assets.Studio2.Scripts.UI.MultiImageButton;
using Assets.Studio2.Scripts.Views.HelpAndSupportView;
using Studio.Scripts.Jalvorix.UI;
using Studio.Tests.Support;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.UI
{
    public class CanvasAndThemeTests : UnityScene
    {
        Canvas NewCanvas(StudioCanvas.CanvasPlacement layer)
        {
            var canvas = Create<Canvas>();
            canvas.gameObject.AddComponent<StudioCanvas>().thisCanvasPlacement = layer;
            return canvas;
        }

        [Fact]
        public void Clicking_a_panel_brings_its_canvas_to_the_front_of_its_layer_below_the_front_layer()
        {
            // The UI manager, canvas register and order controller are created before any canvas,
            // so each new canvas can be picked up by them.
            Create<StudioUIManager>(m => Set(m, "_config", new StudioUIManager.StudioUIManagerConfig()));
            Create<UICanvasRegister>();
            Create<UICanvasOrderController>();
            var front = NewCanvas(StudioCanvas.CanvasPlacement.FRONT);
            var own = NewCanvas(StudioCanvas.CanvasPlacement.MIDDLE);
            var other = NewCanvas(StudioCanvas.CanvasPlacement.MIDDLE);
            var panel = Create<AboutPanel>(p => p.transform.SetParent(own.transform));
            panel.OpenFloatingPanel();

            Click(panel);
            // Clicking moves the panel's own MIDDLE canvas above the other MIDDLE canvas: other 0,
            // own 10. The FRONT canvas stays above both at 20. SendToBack swaps the two MIDDLE
            // values.
            Assert.Equal((0, 10, 20), (other.sortingOrder, own.sortingOrder, front.sortingOrder));
            panel.SendToBack();
            Assert.Equal((10, 0, 20), (other.sortingOrder, own.sortingOrder, front.sortingOrder));
            UICanvasOrderController.I = null;
        }

        [Fact]
        public void Ui_scale_follows_the_screen_height_and_the_users_scale_but_never_shrinks_below_one()
        {
            // The user scale is read from player prefs, so a fresh set is installed first.
            StudioRuntimeUnity.playerPrefs = new StudioPlayerPrefs();
            Screen.height = 2160;
            try
            {
                Create<UICanvasRegister>();
                Create<UIScaler>();
                var scaler = Create<CanvasScaler>(s => s.gameObject.AddComponent<StudioCanvasScaler>());
                // At 2160 pixels high the factor is 2, which is 2160 against 1080.
                Assert.Equal(2f, scaler.scaleFactor);

                StudioRuntimeUnity.playerPrefs.studioSettingsOptions.userScale.Value = 1.5f;
                // The user scale multiplies the factor: 2 × 1.5 = 3.
                Assert.Equal(3f, scaler.scaleFactor);
                Screen.height = 720;
                // A new screen height takes effect on a tick. At 720 pixels the height ratio is
                // about 0.67 and is raised to 1, then 1 × 1.5 = 1.5.
                PlayerLoop.Tick();
                Assert.Equal(1.5f, scaler.scaleFactor);
            }
            finally
            {
                // The statics changed above are restored even if an assertion fails.
                Screen.height = 1080;
                UIScaler.instance = null;
                StudioRuntimeUnity.playerPrefs = null;
            }
        }

        static ColorTheme Theme(out Dictionary<StudioColorTags, Color> palette)
        {
            var theme = ScriptableObject.CreateInstance<ColorTheme>();
            palette = (Dictionary<StudioColorTags, Color>)typeof(ColorTheme).GetField("studioColors", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(theme);
            var ui = (Dictionary<UIColorTags, StudioColorTags>)typeof(ColorTheme).GetField("uiColors", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(theme);
            // ColorNotFound supplies the colour shown for any UI tag that has no mapping.
            palette[StudioColorTags.ColorNotFound] = Color.magenta;
            palette[StudioColorTags.PureWhite] = Color.white;
            palette[StudioColorTags.PureBlack] = Color.black;
            ui[UIColorTags.SelectedBackground] = StudioColorTags.PureWhite;
            ui[UIColorTags.UnselectedBackground] = StudioColorTags.PureBlack;
            return theme;
        }

        [Fact]
        public void Theme_colours_a_tagged_graphic_follow_a_theme_update_and_an_unknown_tag_shows_the_not_found_colour()
        {
            var theme = Theme(out var palette);
            // Both graphics take their colour from the theme when the ColorChooser is created:
            // tagged follows PureWhite, while untagged uses the unmapped hover tag.
            var tagged = Create<Image>(i => { var c = i.gameObject.AddComponent<ColorChooser>(); c.targetGraphic = i; c.colorTheme = theme; c.colorTag = UIColorTags.SelectedBackground; });
            var untagged = Create<Image>(i => { var c = i.gameObject.AddComponent<ColorChooser>(); c.targetGraphic = i; c.colorTheme = theme; c.colorTag = UIColorTags.SelectedBackgroundHover; });
            Assert.Equal(Color.white, tagged.color);

            palette[StudioColorTags.PureWhite] = Color.yellow;
            // UpdateColors pushes the edited palette to the graphics that use it.
            theme.UpdateColors();

            Assert.Equal(Color.yellow, tagged.color);
            Assert.Equal(Color.magenta, untagged.color);
        }

        [Fact]
        public void Multi_image_button_tints_all_its_graphics_on_hover_uses_its_on_state_when_toggled_and_fades_when_disabled()
        {
            var theme = Theme(out _);
            var icon = Create<Image>();
            var label = Create<Image>();
            var button = Create<MultiImageButton>(b =>
            {
                // The CanvasGroup is what the button fades when it is disabled.
                b.gameObject.AddComponent<CanvasGroup>();
                Set(b, "graphics", new Graphic[] { icon, label });
                Set(b, "colorTheme", theme);
                Set(b, "isToggleable", true);
                Set(b, "singleColorGraphics", new StudioColorBlock { normalColorTag = UIColorTags.UnselectedBackground, highligtedColorTag = UIColorTags.SelectedBackground });
                Set(b, "singleColorGraphicsOnState", new StudioColorBlock { normalColorTag = UIColorTags.SelectedBackground, highligtedColorTag = UIColorTags.SelectedBackground });
                b.UpdateColors();
            });

            button.OnPointerEnter(new PointerEventData(EventSystem.current));
            // On hover, every graphic uses the highlighted tag, which is SelectedBackground mapped
            // to PureWhite. On exit they return to UnselectedBackground, which is black.
            Assert.Equal((Color.white, Color.white), (icon.color, label.color));
            button.OnPointerExit(new PointerEventData(EventSystem.current));
            Assert.Equal(Color.black, icon.color);
            button.SetToggleState(true);
            // When toggled on, the button switches to the on-state block, where SelectedBackground
            // gives white.
            Assert.Equal(Color.white, icon.color);
            button.interactable = false;
            // Disabling the button fades the group to an alpha of 0.5, checked to one decimal
            // place.
            Assert.Equal(0.5f, button.GetComponent<CanvasGroup>().alpha, 1);
        }
    }
}
