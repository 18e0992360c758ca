/*
 * Enums of paywall kinds and paywall modal kinds. Every GenericPaywallTypes member except GENERIC
 * carries a DescriptionAttribute with a feature label.
 */
using UnityEngine;
using System.ComponentModel;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows
{
    public enum GenericPaywallTypes
    {
        /// <summary>
        /// This is the only member without a Description attribute, so reading the attribute for it
        /// finds nothing.
        /// </summary>
        GENERIC,
        [Description("Livestreaming")] LIVESTREAMING,
        [Description("Advanced Export Formats")] EXPORT_FILE_FORMATS,
        [Description("Custom Export Skeleton")] EXPORT_SKELETON_OVERRIDES,
        [Description("Advanced Export Options")] EXPORT_ADVANCED_OPTIONS,
        /// <summary>
        /// Some labels repeat. The limit-reached and unavailable members for actor profile, export
        /// options and face filters presets share their text, so the label alone cannot tell them
        /// apart.
        /// </summary>
        [Description("Actor Profile Presets")] ACTOR_PROFILE_PRESETS_LIMIT_REACHED,
        [Description("Character Import")] IMPORT_CHARACTER,
        [Description("Advanced Command API commands")] ADVANCED_COMMAND_API,
        [Description("UDP Trigger Messages")] UDP_TRIGGER_MESSAGE,
        [Description("Face Capture")] FACE_CAPTURE,
        [Description("Export Options Presets")] EXPORT_OPTIONS_PRESETS_LIMIT_REACHED,
        [Description("Actor Profile Presets")] ACTOR_PROFILE_PRESETS_UNAVAILABLE,
        [Description("Export Options Presets")] EXPORT_OPTIONS_PRESETS_UNAVAILABLE,
        [Description("Face Filters Presets")] FACE_FILTERS_PRESETS_LIMIT_REACHED,
        [Description("Face Filters Presets")] FACE_FILTERS_PRESETS_UNAVAILABLE,
        [Description("Elevation Tracking")] ELEVATION_TRACKING_UNAVAILABLE,
    }

    public enum PaywallModalType
    {
        SUBSCRIPTION_PLAN_UPGRADE_NEEDED,
        /// <summary>
        /// The explicit 4 leaves 1 to 3 unnamed. SUBSCRIPTION_PLAN_UPGRADE_NEEDED stays 0 and is
        /// the default value.
        /// </summary>
        SMARTSUIT_PRO_II_NEEDED = 4
    }
}
