/*
 * Drives the calibration overlay: the title, numbered instructions, countdown, status text and the
 * lists of actors. Awake binds three instancers to event lists once. Later calls only clear and
 * refill those lists, and they change text and flag properties, raising the value-changed
 * notification each time. A typical run is ShowCalibrationUI, ShowCalibrationCountdownUI,
 * StartCountdown, ShowCalibrationOngoing and then EndCalibration, which hides the panel and resets
 * it. ShowSpinner is derived from the countdown and status texts rather than stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.Helper;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Models;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.Calibration
{
    public class CalibrationOverlayPanel : FloatingPanelSerializedProperty
    {
        private const string CALIBRATION_INSTRUCTIONS_STRAIGHT_POSE = "Assume calibration pose";
        private const string CALIBRATION_INSTRUCTIONS_INVALID_COIL_STATE = "Get Actors ready";
        private const string CALIBRATION_INSTRUCTIONS_FACE_SAME_DIRECTION = "Face the same direction";
        private const string CALIBRATION_STATUS_CALIBRATING = "Calibrating";
        /// <summary>
        /// Format string; {0} receives the single actor's entity name.
        /// </summary>
        private const string CALIBRATION_STATUS_CALIBRATING_ONE = "Calibrating {0}";
        private const string CALIBRATION_STATUS_CALIBRATING_MULTIPLE = "Calibrating all Actors";
        private const string CALIBRATION_STATUS_ACTORS_OUT_OF_RANGE = "Waiting";
        private const string CALIBRATION_COMPLETE_TEXT = "Calibration complete";

        public bool HasCalibrationCompleted { get; private set; }
        /// <summary>
        /// True while either the countdown or the status text has visible content;
        /// SetCalibrationText("") clears both and so hides it.
        /// </summary>
        public bool ShowSpinner => !string.IsNullOrWhiteSpace(CountdownText) || !string.IsNullOrWhiteSpace(CalibrationText);
        public bool ShowHandsGuidance { get; private set; }
        public bool ShowActorsList { get; private set; }
        public bool ShowSubtitleText { get; private set; }
        public bool ShowCancelButton { get; private set; }
        public bool ShowActorNames { get; private set; }
        public string SuperText { get; private set; }
        public string CalibrationText { get; private set; }
        public string CountdownText { get; private set; }

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.CALIBRATION_COUNTDOWN_PANEL;

        [SerializeField] private ObjectGenericInstancer _actorsInRangeInstancer;
        [SerializeField] private ObjectGenericInstancer _instructionStringsInstancer;
        [SerializeField] private ObjectGenericInstancer _actorNamesInstancer;

        /// <summary>
        /// Readonly because the instancers keep these exact list objects from Awake; they are
        /// cleared, never replaced.
        /// </summary>
        private readonly EventList<CoilCalibratingActor> _coilCalibratingActors = new EventList<CoilCalibratingActor>();
        private readonly EventList<CalibrationInstructions> _instructionsEventList = new EventList<CalibrationInstructions>();
        private readonly EventList<ActorProfileComponent> _actorProfilesEventList = new EventList<ActorProfileComponent>();

        [SuppressMessage("ReSharper", "ParameterHidesMember")]
        protected override void Awake()
        {
            base.Awake();
            _actorsInRangeInstancer.SetDataSource(_coilCalibratingActors);
            _instructionStringsInstancer.SetDataSource(_instructionsEventList);
            _actorNamesInstancer.SetDataSource(_actorProfilesEventList);
        }

        public void ShowCalibrationUI(CalibrationRequestArgs calibrationRequestArgs)
        {
            // With one actor the title names it from index 0, so the list must not be empty; with
            // two or more a generic title is used.
            bool hasMultipleActorsToCalibrate = calibrationRequestArgs.ActorsToCalibrate.Count > 1;
            ShowActorNames = hasMultipleActorsToCalibrate;
            // Appends without clearing, so the list relies on ResetPanelUI having run since the
            // previous calibration.
            _actorProfilesEventList.AddRange(calibrationRequestArgs.ActorsToCalibrate.Select(x => x.entity.GetComponent<ActorProfileComponent>()));
            SuperText = hasMultipleActorsToCalibrate
                ? CALIBRATION_STATUS_CALIBRATING_MULTIPLE
                : string.Format(CALIBRATION_STATUS_CALIBRATING_ONE, calibrationRequestArgs.ActorsToCalibrate[0].entity.name);

            OpenFloatingPanel();
            RaiseOnValueChanged();
        }

        public void ShowCalibrationCountdownUI(bool isCoilProCalibration, bool isCoilProCalibrationValid, bool isMultiActorCoilCalibration)
        {
            // Coil calibration in a valid state with several actors gets two numbered steps,
            // facing first and pose second. An invalid coil state shows "Get Actors ready" without
            // subtitle and sets the status to "Waiting". Every other case shows the single pose
            // instruction.
            if (isCoilProCalibration)
            {
                if (isCoilProCalibrationValid)
                {
                    if (isMultiActorCoilCalibration)
                    {
                        ShowMainText(true, CALIBRATION_INSTRUCTIONS_FACE_SAME_DIRECTION, CALIBRATION_INSTRUCTIONS_STRAIGHT_POSE);
                    }
                    else
                    {
                        ShowMainText(true, CALIBRATION_INSTRUCTIONS_STRAIGHT_POSE);
                    }
                }
                else
                {
                    ShowMainText(false, CALIBRATION_INSTRUCTIONS_INVALID_COIL_STATE);
                    SetCalibrationText(CALIBRATION_STATUS_ACTORS_OUT_OF_RANGE);
                }
            }
            else
            {
                ShowMainText(true, CALIBRATION_INSTRUCTIONS_STRAIGHT_POSE);
            }
        }

        public void HideCalibrationUI()
        {
            CloseFloatingPanel();
            ResetPanelUI();
        }

        /// <summary>
        /// For a countdownTime of 3 this shows "3", "2" and "1", calls the callback once per number
        /// and waits about one second after each, about 3 seconds in all. Zero or less returns at
        /// once without ticks.
        /// </summary>
        public async Task StartCountdown(int countdownTime, Action countdownTickCallback)
        {
            // Clears the status text first so only the countdown drives the spinner.
            SetCalibrationText("");

            for (int remainingTimeInSeconds = countdownTime; remainingTimeInSeconds > 0; remainingTimeInSeconds--)
            {
                SetCalibrationCountdownText(remainingTimeInSeconds.ToString());
                countdownTickCallback();
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Shows the completion line without subtitle for the given delay, then closes the panel
        /// and resets all its state.
        /// </summary>
        public async Task EndCalibration(int delayInMillis)
        {
            ShowMainText(false, CALIBRATION_COMPLETE_TEXT);
            await Task.Delay(delayInMillis);
            HideCalibrationUI();
        }

        /// <summary>
        /// Adds to any actors already listed; ResetPanelUI is what empties the list.
        /// </summary>
        public void SetCoilCalibratingActors(List<CoilCalibratingActor> coilActors)
        {
            foreach (CoilCalibratingActor actor in coilActors)
            {
                _coilCalibratingActors.Add(actor);
            }
        }

        public void SetShowActorsInRangeList(bool showActorsInRangeList)
        {
            ShowActorsList = showActorsInRangeList;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Clears the flags, texts and all three lists, so the next calibration starts empty;
        /// SuperText and ShowSubtitleText are left for the next setup to overwrite.
        /// </summary>
        public void ResetPanelUI()
        {
            HasCalibrationCompleted = false;
            ShowHandsGuidance = false;
            ShowCancelButton = false;
            ShowActorsList = false;
            ShowActorNames = false;
            CalibrationText = null;
            CountdownText = null;

            _instructionsEventList.Clear();
            _coilCalibratingActors.Clear();
            _actorProfilesEventList.Clear();

            RaiseOnValueChanged();
        }

        public void ShowCalibrationOngoing()
        {
            CountdownText = "";
            CalibrationText = CALIBRATION_STATUS_CALIBRATING;
            RaiseOnValueChanged();
        }

        public void SetCalibrationText(string text)
        {
            CountdownText = "";
            CalibrationText = text;
            RaiseOnValueChanged();
        }

        public void SetCancelButtonVisibility(bool visible)
        {
            ShowCancelButton = visible;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Numbers start at 1 and show only when more than one instruction is given; for example
        /// two instructions yield entries 1 and 2 with ShowNumber true, and one yields entry 1 with
        /// ShowNumber false.
        /// </summary>
        private void ShowMainText(bool alsoShowSubtitle, params string[] instructions)
        {
            _instructionsEventList.Clear();

            for (int i = 0; i < instructions.Length; i++)
            {
                string instruction = instructions[i];
                _instructionsEventList.Add(new CalibrationInstructions(instruction, i + 1, instructions.Length > 1));
            }

            ShowSubtitleText = alsoShowSubtitle;
            RaiseOnValueChanged();
        }

        private void SetCalibrationCountdownText(string countdownText)
        {
            CountdownText = countdownText;
            RaiseOnValueChanged();
        }
    }
}
