/*
 * A button that tints several graphics at once instead of a single target graphic. Colors are
 * authored as theme tags, and UpdateColors resolves them into ColorBlocks, which state transitions
 * then cross-fade onto the graphics. They use either one block for all the graphics or one block
 * per graphic by index. When the button is toggleable and on, a separate set of on-state blocks is
 * used. Each transition also sets the CanvasGroup alpha and enables or disables the hover
 * elements. Transitions only show new theme colors after UpdateColors has resolved them again.
 */
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.UI.MultiImageButton
{
    public class MultiImageButton : Button
    {
        /// <summary>
        /// The graphics that are tinted. Null entries are skipped.
        /// </summary>
        [SerializeField] private Graphic[] graphics = new Graphic[0];

        [SerializeField] private ColorTheme colorTheme;
        
        /// <summary>
        /// Tag blocks matched to graphics by index. They are used only when useSeparateColorBlocks
        /// is set.
        /// </summary>
        [SerializeField] private StudioColorBlock[] graphicColors = new StudioColorBlock[0];
        [SerializeField] private StudioColorBlock singleColorGraphics = new StudioColorBlock();

        [SerializeField] private bool useSeparateColorBlocks;

        /// <summary>
        /// The resolved colors that transitions apply. They are written only by UpdateColors and
        /// otherwise keep their serialized values.
        /// </summary>
        [SerializeField] private ColorBlock[] actualGraphicColors = new ColorBlock[0];
        [SerializeField] private ColorBlock actualSingleGraphicColors;

        /// <summary>
        /// When false, the hover component is never looked up, so hover elements are left alone.
        /// </summary>
        [SerializeField] private bool controlHoveringEnableDisable = true;
        private CanvasGroup _canvasGroup = null;
        private Assets.Studio2.Scripts.Views.SceneView.UI.LACS.HoveringEnableDisable _hoveringEnableDisable = null;

        // color for when the button is toggled on
        [SerializeField] private bool isToggleable;
        
        [SerializeField] private bool isOn;
        
        /// <summary>
        /// On-state counterparts of the tag blocks. They are resolved only when isToggleable is
        /// set.
        /// </summary>
        [SerializeField] private StudioColorBlock[] graphicColorsOnState = new StudioColorBlock[0];
        [SerializeField] private StudioColorBlock singleColorGraphicsOnState = new StudioColorBlock();

        [SerializeField] private ColorBlock[] actualGraphicColorsOnState = new ColorBlock[0];
        [SerializeField] private ColorBlock actualSingleGraphicColorsOnState;

        protected override void Awake()
        {
            base.Awake();

            // Navigation.Mode.None keeps keyboard and controller navigation from moving to this
            // button.
            navigation = new Navigation()
            {
                mode = Navigation.Mode.None
            };

            // Both lookups leave the fields null when the component is absent, and
            // DoStateTransition checks for that.
            TryGetComponent(out _canvasGroup);
            if (controlHoveringEnableDisable)
            {
                TryGetComponent(out _hoveringEnableDisable);
            }
        }

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            // The on-state colors need both flags. A non-toggleable button whose isOn is set still
            // uses the normal colors.
            if (isToggleable && isOn)
            {
                ApplyColors(state, instant, actualSingleGraphicColorsOnState, actualGraphicColorsOnState);
            }
            else
            {
                ApplyColors(state, instant, actualSingleGraphicColors, actualGraphicColors);
            }

            // Every state except Disabled counts as interactable.
            bool isInteractable = state != SelectionState.Disabled;

            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = global::Studio2.Scripts.Utilities.UiUtilities.GetInteractableAlpha(isInteractable);
            }
            
            if (controlHoveringEnableDisable && _hoveringEnableDisable != null)
            {
                // A toggleable button turns hovering off while it is on. For example, toggleable,
                // on and interactable gives false. A non-toggleable button simply follows
                // interactability.
                bool enableHoveringElements = isToggleable ? isInteractable && !isOn : isInteractable;
                _hoveringEnableDisable.SetEnabled(enableHoveringElements);
            }
        }

        protected void ApplyColors(SelectionState state, bool instant, ColorBlock singleColorBlock, ColorBlock[] multipleColorBlocks)
        {
            // In single-block mode every graphic fades to the same color.
            if (!useSeparateColorBlocks)
            {
                Color targetColor = GetTargetColor(state, singleColorBlock);
                foreach (var graphic in graphics)
                {
                    if (graphic == null)
                    {
                        continue;
                    }

                    // The fade time comes from the base button's colors, not from the applied
                    // blocks. A duration of zero makes the change instant.
                    graphic.CrossFadeColor(targetColor, instant ? 0f : colors.fadeDuration, ignoreTimeScale: true,
                        useAlpha: true);
                }
            }
            else
            {
                for (int i = 0; i < graphics.Length; i++)
                {
                    // A graphic without a matching block gets default(ColorBlock), whose colors
                    // are all zero. For example, with 3 graphics and 2 blocks, the third graphic
                    // fades to transparent black.
                    ColorBlock colorBlock = multipleColorBlocks.Length < i + 1
                        ? default(ColorBlock)
                        : multipleColorBlocks[i];
                    Color targetColor = GetTargetColor(state, colorBlock);
                    graphics[i]?.CrossFadeColor(targetColor, instant ? 0f : colors.fadeDuration, ignoreTimeScale: true,
                        useAlpha: true);
                }
            }
        }

        private Color GetTargetColor(SelectionState state, ColorBlock colorBlock)
        {
            switch (state)
            {
                case SelectionState.Normal:
                    return colorBlock.normalColor;

                case SelectionState.Highlighted:
                    return colorBlock.highlightedColor;

                case SelectionState.Pressed:
                    return colorBlock.pressedColor;

                case SelectionState.Selected:
                    return colorBlock.selectedColor;

                case SelectionState.Disabled:
                    return colorBlock.disabledColor;

                default:
                    // States without a case show as magenta.
                    return Color.magenta;
            }
        }

        public void UpdateColors()
        {
            // Only one of the single block or the block array is resolved per call, chosen by
            // useSeparateColorBlocks.
            UpdateColors(singleColorGraphics, ref actualSingleGraphicColors, graphicColors, ref actualGraphicColors);

            if (isToggleable)
            {
                // The on-state blocks are resolved only when toggleable, which matches
                // DoStateTransition reading them only in that case.
                UpdateColors(singleColorGraphicsOnState, ref actualSingleGraphicColorsOnState, graphicColorsOnState, ref actualGraphicColorsOnState);
            }
        }

        private void UpdateColors(StudioColorBlock singleColor, ref ColorBlock actualSingleColor, StudioColorBlock[] multiColors, ref ColorBlock[] actualMultiColors)
        {
            if (useSeparateColorBlocks)
            {
                // The array is rebuilt to the tag array's length, so resizing the tags resizes the
                // resolved blocks.
                actualMultiColors = new ColorBlock[multiColors.Length];

                for (int i = 0; i < multiColors.Length; i++)
                {
                    actualMultiColors[i].normalColor = colorTheme.GetUIColor(multiColors[i].normalColorTag);
                    actualMultiColors[i].highlightedColor = colorTheme.GetUIColor(multiColors[i].highligtedColorTag);
                    actualMultiColors[i].pressedColor = colorTheme.GetUIColor(multiColors[i].pressedColorTag);
                    actualMultiColors[i].selectedColor = colorTheme.GetUIColor(multiColors[i].selectedColorTag);
                    actualMultiColors[i].disabledColor = colorTheme.GetUIColor(multiColors[i].disabledColorTag);
                    // The fade duration is copied but not read by ApplyColors, which uses the base
                    // button's colors.fadeDuration.
                    actualMultiColors[i].fadeDuration = multiColors[i].fadeDuration;
                    actualMultiColors[i].colorMultiplier = multiColors[i].colorMultiplier;
                }
            }
            else
            {
                actualSingleColor.normalColor = colorTheme.GetUIColor(singleColor.normalColorTag);
                actualSingleColor.highlightedColor = colorTheme.GetUIColor(singleColor.highligtedColorTag);
                actualSingleColor.pressedColor = colorTheme.GetUIColor(singleColor.pressedColorTag);
                actualSingleColor.selectedColor = colorTheme.GetUIColor(singleColor.selectedColorTag);
                actualSingleColor.disabledColor = colorTheme.GetUIColor(singleColor.disabledColorTag);
                actualSingleColor.fadeDuration = singleColor.fadeDuration;
                actualSingleColor.colorMultiplier = singleColor.colorMultiplier;
            }
        }
        
        public void SetToggleState(bool isOn)
        {
            this.isOn = isOn;
            // Re-applies the current state instantly, so the toggled colors appear without a fade.
            DoStateTransition(currentSelectionState, instant: true);
        }
    }
}
