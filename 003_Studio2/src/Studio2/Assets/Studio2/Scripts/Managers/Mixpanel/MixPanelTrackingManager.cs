/*
 * An enum of generic tracking events. Each member carries a lowercase snake_case string in a
 * System.ComponentModel DescriptionAttribute, which reflection can read back. Values run
 * implicitly from 0 except where a member sets one explicitly. The explicit values leave gaps at
 * 15, 17, 22 to 25, 29, 35, 37, 38, 40, 42, 43 and 45, so from HELP_AND_SUPPORT_OPENED onward a
 * member's number no longer matches its place in the list.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Jalvorix.Smartsuit;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Views.SceneView.UI.LACS;

namespace Studio2.Scripts.Managers
{
    public enum GenericMixpanelEvents
    {
        [Description("studio_started")] STUDIO_STARTED,
        [Description("forgot_password_clicked")] FORGOT_PASSWORD_CLICKED,
        [Description("signup_clicked")] SIGNUP_CLICKED,
        [Description("studio_settings_opened")] STUDIO_SETTINGS_OPENED,
        [Description("recording_countdown_stopped")] RECORDING_COUNTDOWN_STOPPED,
        [Description("locomotion_reset")] LOCOMOTION_RESET,
        
        [Description("remote_app_connected_initialized")] REMOTE_APP_CONNECTION_INITIALIZED,
        [Description("remote_app_connection_established")] REMOTE_APP_CONNECTION_ESTABLISHED,
        [Description("team_dropdown_opened")] TEAM_DROPDOWN_OPENED,

        [Description("footlock_segment_moved")] FOOTLOCK_SEGMENT_MOVED,
        [Description("footlock_segment_resized")] FOOTLOCK_SEGMENT_RESIZED,
        [Description("footlock_segment_created")] FOOTLOCK_SEGMENT_CREATED,
        [Description("footlock_segment_deleted")] FOOTLOCK_SEGMENT_DELETED,
        [Description("onboarding_shown")] ONBOARDING_SHOWN,
        [Description("studio_settings_reset")] STUDIO_SETTINGS_RESET,
        /// <summary>
        /// Set to 16 after STUDIO_SETTINGS_RESET at 14, leaving 15 unused.
        /// KEYBOARD_SHORTCUTS_PANEL_OPENED then sets 18, and the three members after it count on as
        /// 19, 20 and 21.
        /// </summary>
        [Description("help_and_support_opened")] HELP_AND_SUPPORT_OPENED = 16,
        [Description("keyboard_shortcuts_panel_opened")] KEYBOARD_SHORTCUTS_PANEL_OPENED = 18,

        [Description("clip_folder_created")]
        CLIP_FOLDER_CREATED,

        [Description("multiclip_editing_active_clip_changed")]
        MULTICLIP_EDITING_ACTIVE_CLIP_CHANGED,

        [Description("calibration_tutorial_video_opened")]
        CALIBRATION_TUTORIAL_VIDEO_OPENED,

        /// <summary>
        /// Jumps from CALIBRATION_TUTORIAL_VIDEO_OPENED at 21 to 26. The two calibration
        /// recommendation members follow as 27 and 28.
        /// </summary>
        [Description("change_team")]
        CHANGE_TEAM = 26,

        [Description("calibration_recommendation_shown")]
        CALIBRATION_RECOMMENDATION_SHOWN,

        [Description("calibration_recommendation_used")]
        CALIBRATION_RECOMMENDATION_USED,

        /// <summary>
        /// Set to 30, so PROJECT_RENAMED through CART_OPENED take 31 to 34.
        /// </summary>
        [Description("scene_renamed")]
        SCENE_RENAMED = 30,

        [Description("project_renamed")]
        PROJECT_RENAMED,

        /// <summary>
        /// On this member, TOP_UP_BALANCE_CLICKED and REMOTE_APP_CONNECTION_INITIALIZED, the
        /// attribute text differs from the lowercased member name. Code that reads the
        /// DescriptionAttribute gets the attribute text.
        /// </summary>
        [Description("library_results_page_changed")]
        SEARCH_PAGE_CHANGED,

        [Description("cart_topup_balance_clicked")]
        TOP_UP_BALANCE_CLICKED,

        [Description("cart_opened")]
        CART_OPENED,

        [Description("offline_license_expired")]
        OFFLINE_LICENSE_EXPIRED = 36,

        [Description("copy_scene")] COPY_SCENE = 39,

        [Description("usb_device_log_file_requested")]
        USB_DEVICE_LOG_FILE_REQUESTED = 41,

        [Description("import_character_panel_opened")]
        IMPORT_CHARACTER_PANEL_OPENED = 44,

        /// <summary>
        /// Set to 46, and the remaining members count on to LOCOMOTION_UPGRADE at 51.
        /// </summary>
        [Description("devices_list_opened")] DEVICES_LIST_OPENED = 46,

        [Description("remote_app_connection_rejected")]
        REMOTE_APP_CONNECTION_REJECTED,

        [Description("coil_pro_potential_firmware_update_panel_shown")]
        COIL_PRO_POTENTIAL_FIRMWARE_UPDATE_PANEL_SHOWN,
        
        [Description("coil_pro_residual_volume_threshold_changed")]
        COIL_PRO_RESIDUAL_VOLUME_THRESHOLD_CHANGED,
        [Description("coil_pro_residual_volume_reset")]
        COIL_PRO_RESIDUAL_VOLUME_RESET,

        [Description("locomotion_upgrade")] LOCOMOTION_UPGRADE
    }
}
