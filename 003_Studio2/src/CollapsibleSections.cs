/*
 * Keys for collapsible UI sections, grouped by hundreds for each area: general sections, the
 * details panel, the outliner, export, and then actor sections. Description gives a display title
 * for some details members. Obsolete members keep their numbers, so values 0, 101 and 400 to 404
 * stay taken.
 */
using System.ComponentModel;

public enum CollapsibleSections
{
    [System.Obsolete] DEVICE_MANAGER_WIFI_ADVANCED_SETTINGS = 0,

    SYNC_STATUS_PENDING_ITEMS = 10,

    LIVESTREAMING_SETTINGS = 20,

    [Description("Device diagnostics")] DETAILS_DEVICE_DIAGNOSTICS = 100,
    [System.Obsolete] DETAILS_FACE_CAPTURE_FILTERS = 101,
    [Description("Actor filters")] DETAILS_ACTOR_FILTERS = 102,
    [Description("Retargeting options")] DETAILS_RETARGETING_OPTIONS = 103,
    [Description("Coil Pro options")] DETAILS_COIL_PRO_OPTIONS = 104,
    [Description("Transform")] DETAILS_TRANSFORM = 105,

    OUTLINER_GENERIC_ENTITIES = 200,
    OUTLINER_ENTITIES = 201,
    OUTLINER_CHARACTERS = 202,
    OUTLINER_LIVE_INPUTS = 203,
    OUTLINER_CLIPS = 204,
    OUTLINER_GLOBAL_POS = 205,

    EXPORT_SKELETON_PRESET_OPTIONS = 300,
    EXPORT_ADVANCED_SETTINGS = 301,
    EXPORT_FILE_FORMAT_OPTIONS = 302,

    [System.Obsolete] ACTOR_FILTERS_BODY = 400,
    [System.Obsolete] ACTOR_FILTERS_HANDS = 401,
    [System.Obsolete] ACTOR_RETARGETING = 402,
    [System.Obsolete] ACTOR_FILTERS_FACE = 403,

    [System.Obsolete] ACTOR_RETARGETING_ADJUSTMENTS = 404
}
