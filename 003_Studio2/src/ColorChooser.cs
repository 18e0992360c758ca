/*
 * Applies colors from a ColorTheme asset to the UI component on the same GameObject, and applies
 * them again whenever the theme raises its update event. Resolve caches the Graphic, Selectable
 * and TMP input field found here. UpdateColor then looks up each stored UIColorTags value in the
 * theme. A Selectable gets a full ColorBlock, a plain Graphic gets a single color, and an input
 * field also gets caret and selection colors. Awake subscribes to the theme and OnDestroy
 * unsubscribes, so both need to see the same theme reference.
 */
using Studio2.Scripts.UI.ColorManagement;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ReadOnly = Studio2.CustomInspector.ReadOnlyAttribute;

namespace Studio2.Scripts.UI.ColorManagement
{
    [Serializable]
    [ExecuteAlways]
    public class ColorChooser : MonoBehaviour
    {
        [ReadOnly]
        public Graphic targetGraphic;

        [ReadOnly]
        public Selectable targetSelectable;

        [ReadOnly]
        public TMP_InputField targetInputField;

        [HideInInspector]
        public UIColorTags colorTag;
        public ColorTheme colorTheme;

        [HideInInspector]
        public UIColorTags normalColorTag;

        [HideInInspector]
        public UIColorTags highlightedColorTag;

        [HideInInspector]
        public UIColorTags pressedColorTag;

        [HideInInspector]
        public UIColorTags selectedColorTag;

        [HideInInspector]
        public UIColorTags disabledColorTag;

        [HideInInspector]
        public UIColorTags caretColorTag;

        [HideInInspector]
        public UIColorTags selectionColorTag;

        /// <summary>
        /// Colors are applied once here, so the element matches the theme before any update event
        /// fires.
        /// </summary>
        void Awake()
        {
            if (colorTheme != null)
            {
                colorTheme.onColorThemeUpdated += ColorTheme_OnColorThemeUpdated;
                UpdateColor();
            }
        }

        void OnDestroy()
        {
            if (colorTheme != null)
            {
                colorTheme.onColorThemeUpdated -= ColorTheme_OnColorThemeUpdated;
            }
        }

        private void ColorTheme_OnColorThemeUpdated(object sender, EventArgs e)
        {
            UpdateColor();
        }

        public void UpdateColor()
        {
            if (colorTheme == null) return;

            // A Selectable takes precedence: when one exists, colorTag is not applied to the
            // Graphic, and the five state tags alone decide its look.
            if (targetSelectable != null)
            {
                ColorBlock colorBlock = new ColorBlock();
                colorBlock.normalColor = colorTheme.GetUIColor(normalColorTag);
                colorBlock.highlightedColor = colorTheme.GetUIColor(highlightedColorTag);
                colorBlock.pressedColor = colorTheme.GetUIColor(pressedColorTag);
                colorBlock.selectedColor = colorTheme.GetUIColor(selectedColorTag);
                colorBlock.disabledColor = colorTheme.GetUIColor(disabledColorTag);
                // A multiplier of 1 leaves the theme colors unscaled, and 0.1 is the length in
                // seconds of the fade between states.
                colorBlock.colorMultiplier = 1f;
                colorBlock.fadeDuration = .1f;

                targetSelectable.colors = colorBlock;
            }
            else if (targetGraphic != null)
            {
                targetGraphic.color = colorTheme.GetUIColor(colorTag);
            }

            if (targetInputField != null)
            {
                targetInputField.caretColor = colorTheme.GetUIColor(caretColorTag);
                targetInputField.selectionColor = colorTheme.GetUIColor(selectionColorTag);
            }
        }

        /// <summary>
        /// Looks only at components on this GameObject. Any that are absent become null, and
        /// UpdateColor skips them.
        /// </summary>
        public void Resolve()
        {
            targetGraphic = GetComponent<Graphic>();
            targetSelectable = GetComponent<Selectable>();
            targetInputField = GetComponent<TMP_InputField>();
        }
    }
}
