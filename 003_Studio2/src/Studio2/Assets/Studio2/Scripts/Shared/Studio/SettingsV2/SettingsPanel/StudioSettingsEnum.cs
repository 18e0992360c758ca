/*
 * Settings identifiers grouped into blocks that start at multiples of 100 (0, 100, up to 800),
 * with members in each block counting up by one. An UpdateType enum numbered 1 to 3 follows.
 */
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings
{
    public enum StudioSettingsEnum
    {
        UI_SCALE = 0,
        AUTO_UPDATE_STUDIO,
        
        /// <summary>
        /// Members after this count up from 100, so USE_NEW_LOCOMOTION_SOLVER is 104.
        /// </summary>
        CALIBRATION_COUNTDOWN = 100,
        RECORDING_COUNTDOWN,
        AUTO_ENTER_ISOLATION_MODE,
        REINITIALIZE_COIL_ON_CALIBRATION,
        USE_NEW_LOCOMOTION_SOLVER,
        
        COMMAND_API_KEY = 200,
        COMMAND_API_PORT,
        
        SENSOR_HUB_PORT = 300,
        SONY_GOLEM_LISTEN_PORTS,
        AUTO_PAIR_CONNECTED_DEVICES,

        AMBIENT_OCCLUSION = 400,
        MESH_OUTLINE,
        
        SOUND_ENABLED = 500,
        
        SEND_UDP_TRIGGER_MESSAGES = 600,
        RECEIVE_UDP_TRIGGER_MESSAGES,
        UDP_TRIGGER_MESSAGES_PORT,
        
        USER_FEEDBACK_ENABLED = 700,
        
        /// <summary>
        /// Written explicitly as 701, the same value it would take implicitly after
        /// USER_FEEDBACK_ENABLED.
        /// </summary>
        MEASUREMENT_METRIC = 701,
        
        ONBOARDING_CONTENT_ENABLED = 800
    }

    /// <summary>
    /// No member has the value 0, so default(UpdateType) matches none of the named members.
    /// </summary>
    public enum UpdateType
    {
        Create = 1,
        Update = 2,
        Delete = 3
    }
}
