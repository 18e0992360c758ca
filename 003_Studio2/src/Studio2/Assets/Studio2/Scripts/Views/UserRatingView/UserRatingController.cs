/*
 * User actions for rating, with the first seven tagged with CoreUserAction and the rest untagged.
 */
using Studio.Scripts.Jalvorix.UI.Panels;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;
using Studio2.Scripts.InfoContent;
using UnityEngine.EventSystems;
using TMPro;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;

namespace Assets.Studio2.Scripts.Views.UserRatingView
{
    public enum UserRatingActions
    {
        /// <summary>
        /// Tagged members hold the values 0 to 6 and untagged ones hold 7 to 14. Inserting a member
        /// shifts the number of every member after it.
        /// </summary>
        [CoreUserAction] RECORDING_FINISHED_SUCCESS,
        [CoreUserAction] EXPORT_CLIPS_SUCCESS,
        [CoreUserAction] LIVESTREAMING_END,
        [CoreUserAction] MOTION_LIBRARY_DOWNLOAD,
        [CoreUserAction] CHARACTER_IMPORT_SUCCESS,
        [CoreUserAction] CHARACTER_RETARGETED,
        [CoreUserAction] CALIBRATION_SUCCESS,

        /// <summary>
        /// No member from here on carries the attribute, including the failed counterparts of
        /// tagged successes and LIVESTREAMING_START.
        /// </summary>
        OPEN_SCENE,
        RECORDING_FINISHED_FAILED,
        EXPORT_CLIPS_FAILED,
        LIVESTREAMING_START,
        CHARACTER_IMPORT_FAILED,
        LIVE_INPUT_PAIRED,
        OPEN_SCENE_CLIP,
        CALIBRATION_FAILED
    }
}
