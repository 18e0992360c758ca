/*
 * Holds a two-level color palette as a ScriptableObject: UI tags map to studio tags, and studio
 * tags map to actual colors, so several UI roles can share one base color. GetUIColor resolves a
 * tag through both dictionaries. A missing entry at either level logs a warning and yields the
 * ColorNotFound color. UpdateColors is exposed as an inspector button and raises
 * onColorThemeUpdated so that subscribers reapply their colors.
 */
using Entities.Abstractions.Helper;
using Studio2.CustomInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.UI.ColorManagement
{
    [CreateAssetMenu(fileName = "New Theme", menuName = "Scriptable Objects/Color Theme", order = 2)]
    public class ColorTheme : ScriptableObject
    {
        [SerializeField]
        private SerializedDictionary<StudioColorTags, Color> studioColors = new SerializedDictionary<StudioColorTags, Color>();

        [SerializeField]
        private SerializedDictionary<UIColorTags, StudioColorTags> uiColors = new SerializedDictionary<UIColorTags, StudioColorTags>();

        public event EventHandler onColorThemeUpdated;

        /// <summary>
        /// Read-only views over the serialized dictionaries, so callers can read the palette but
        /// not change it through these.
        /// </summary>
        public IReadOnlyDictionary<StudioColorTags, Color> studioColorPalette => studioColors;
        public IReadOnlyDictionary<UIColorTags, StudioColorTags> uiColorPalette => uiColors;

        [Button]
        public void UpdateColors() => onColorThemeUpdated?.Invoke(this, EventArgs.Empty);

        public Color GetUIColor(UIColorTags colorTag)
        {
            if (!uiColorPalette.ContainsKey(colorTag))
            {
                Logger.GetLogger<ColorTheme>().Warning($"UIColorTag {colorTag} not found in UI color theme");
                return studioColorPalette[StudioColorTags.ColorNotFound];
            }

            // Example: a UI tag that maps to a studio tag with no color still ends in the
            // ColorNotFound color, through the check in GetStudioColor.
            return GetStudioColor(uiColorPalette[colorTag]);
        }

        public Color GetStudioColor(StudioColorTags colorTag)
        {
            if (!studioColorPalette.ContainsKey(colorTag))
            {
                Logger.GetLogger<ColorTheme>().Warning($"StudioColorTag {colorTag} not found in Studio color theme");
                return studioColorPalette[StudioColorTags.ColorNotFound];
            }
            
            return studioColorPalette[colorTag];
        }
    }
}
