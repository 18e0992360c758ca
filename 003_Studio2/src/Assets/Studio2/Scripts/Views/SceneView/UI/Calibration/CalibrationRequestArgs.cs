/*
 * Carries one calibration request: the actors, the subset with a coil attached, whether coil
 * calibration runs and the input sent with the command. Each constructor chains to the list
 * constructor, which sets the actors and computes the coil subset and flag. The input starts from
 * the stored countdown setting with the custom pose on. Overloads can replace it or set skip flags
 * on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Components;
using Entities.Helper;
using EntityTypes.CommandApiTypes;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.Calibration
{
    public class CalibrationRequestArgs : EventArgs
    {
        public bool DoCoilProCalibration { get; }
        public List<NewtonComponent> ActorsToCalibrate { get; } = new List<NewtonComponent>();
        public List<NewtonComponent> CoilActorsToCalibrate { get; } = new List<NewtonComponent>();

        /// <summary>
        /// Default input; the countdown setting is cast to int, which drops any fraction.
        /// </summary>
        public CommandAPICalibrationInput CalibrationInput { get; } = new CommandAPICalibrationInput
        {
            countdownDelay = (int)StudioRuntimeUnity.playerPrefs.studioSettingsOptions.calibrationCountdown.Value,
            useCustomPose = true,
        };

        public CalibrationRequestArgs(List<NewtonComponent> actors, bool calibrateOnlyPose = false)
        {
            // Replaces the list created by the property initializer with the caller's list itself.
            ActorsToCalibrate = actors;

            CoilActorsToCalibrate = actors.Where(x => x.IsCoilProAttached(out _)).ToList();
            // Coil calibration runs only when not limited to pose and at least one actor has a
            // coil; for example 3 actors with 1 coil and calibrateOnlyPose false gives true.
            DoCoilProCalibration = !calibrateOnlyPose && CoilActorsToCalibrate.Count > 0;
        }

        public CalibrationRequestArgs(NewtonComponent actor, bool calibrateOnlyPose = false) : this(
            new List<NewtonComponent>
            {
                actor
            }, calibrateOnlyPose)
        {
        }

        /// <summary>
        /// Chains with calibrateOnlyPose left false. A null input keeps the default; otherwise it
        /// replaces the default after a delay of -1 is swapped for the settings value.
        /// </summary>
        public CalibrationRequestArgs(CommandAPICalibrationInput calibrationInput, List<NewtonComponent> actors) : this(
            actors)
        {
            if (calibrationInput != null)
            {
                if (calibrationInput.countdownDelay == -1)
                {
                    // -1 indicates that the countdown delay from the settings should be used.
                    calibrationInput.countdownDelay =
                        (int)StudioRuntimeUnity.playerPrefs.studioSettingsOptions.calibrationCountdown.Value;
                }

                CalibrationInput = calibrationInput;
            }
        }

        /// <summary>
        /// This constructor is used for calibration of the Suit and Gloves separately
        /// </summary>
        public CalibrationRequestArgs(bool calibrateSmartsuit, bool calibrateSmartgloves, NewtonComponent actor)
            : this(actor)
        {
            // Changes the default input made by the chained constructor, so each flag skips the
            // device not asked for.
            CalibrationInput.skipSuit = !calibrateSmartsuit;
            CalibrationInput.skipGloves = !calibrateSmartgloves;
        }

        public bool IsCalibrationAllowed()
        {
            // All returns true for an empty list, so a request with no actors counts as allowed.
            return ActorsToCalibrate.All(x => x.IsCalibrationAllowed(out _));
        }

        public bool IsCoilProCalibrationAllowed()
        {
            return CoilActorsToCalibrate.All(x => x.IsCoilProCalibrationAllowed(out _, out _));
        }
    }
}
