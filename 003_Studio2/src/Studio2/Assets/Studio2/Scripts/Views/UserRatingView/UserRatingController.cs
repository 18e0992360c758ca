using Production.Scripts.Studio2.Scripts.Extra;
using Studio.Scripts.Jalvorix.UI.Panels;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;
using Studio.Scripts.Shared;
using Studio.Scripts.Shared.Mixpanel;
using Studio2.Scripts.DependencyInjection.TransientHierarchyInjection;
using Studio2.Scripts.InfoContent;
using UnityEngine.EventSystems;
using TMPro;
using Studio2.Scripts.CoreCommands;
using Jalvorix.Core.AttributesAndCustomDrawers.Scripts.AttributesAndDrawers.Core;
using Studio2.Scripts.Data.HelpAndSupport;
using Studio2.Scripts.Data.UserRating;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;
using Studio.Scripts.Shared.DragAndDrop;

namespace Assets.Studio2.Scripts.Views.UserRatingView
{
    public enum UserRatingActions
    {
        [CoreUserAction] RECORDING_FINISHED_SUCCESS,
        [CoreUserAction] EXPORT_CLIPS_SUCCESS,
        [CoreUserAction] LIVESTREAMING_END,
        [CoreUserAction] MOTION_LIBRARY_DOWNLOAD,
        [CoreUserAction] CHARACTER_IMPORT_SUCCESS,
        [CoreUserAction] CHARACTER_RETARGETED,
        [CoreUserAction] CALIBRATION_SUCCESS,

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
