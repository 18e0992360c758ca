/*
 * Shows one paired device in the coil diagnostics list, where the status text, tooltip, color and
 * optional debug text all come from a cached signal status and residual quality. UpdateUIValues
 * refreshes that cache from the helper and raises a value-changed notification so bound properties
 * are re-read. It runs once when the entry starts and again whenever the owning instancer asks.
 * Status and color are chosen in two stages: the signal status decides first, and only a found or
 * flip-undecided signal falls through to the residual quality. The EMF residual percent is read
 * from the component on each access rather than cached.
 */
using System;
using Entities.Components.LiveInput;
using Entities.Extensions;
using Entities.Helper;
using MathNet.Numerics;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class CoilProDiagnosticsPairedDeviceEntry : SelectedListDataViewEntryWithProperty<SmartglovesComponent>
    {
        /// <summary>
        /// Written by UpdateUIValues and read by every status-dependent property, so it keeps its
        /// default value until the first update.
        /// </summary>
        private CoilSignalStatus _signalStatus;
        private CoilResidualQuality _residualQuality;

        /// <summary>
        /// Not cached: each read asks the component again, so the percent shown can be newer than
        /// the cached quality label.
        /// </summary>
        private float _latestEmfResidualPercent => value.GetCoilProSensorEmfResidual();

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            // Fills the cache right away so the entry's first render already has a status instead
            // of the enum defaults.
            UpdateUIValues();
        }

        public override string displayName => InputDeviceUtilities.GetDisplayName(value, true);

        public string StatusText => GetStatusText();
        public string StatusTooltip => GetStatusTooltip();
        public string DebugText => GetDebugText();

        /// <summary>
        /// False whenever the debug-info flag is off, because GetDebugText returns null then.
        /// </summary>
        public bool ShowDebugText => !string.IsNullOrWhiteSpace(DebugText);

        public bool ShowEmfFlipUndecidedWarning => _signalStatus == CoilSignalStatus.FlipUndecided;

        public Color StatusColor => StudioColorManager.GetColor(GetRangeStatusColorTag());

        public Sprite DeviceIcon => InputDeviceUtilities.GetInputDeviceIcon(value, SpriteSizes.SMALL);
        
        public void UpdateUIValues()
        {
            _signalStatus = CoilProHelper.GetCoilSignalStatus(value);
            _residualQuality = CoilProHelper.GetCoilSignalQuality(value);
            // Both fields are written before the notification so listeners reading StatusText and
            // StatusColor see a matching pair.
            RaiseOnValueChanged();
        }

        private string GetStatusText()
        {
            switch (_signalStatus)
            {
                case CoilSignalStatus.Error:
                case CoilSignalStatus.SignalNone:
                    return _signalStatus.GetDescription();
                case CoilSignalStatus.SignalFound:
                case CoilSignalStatus.FlipUndecided:
                    return GetSignalQualityText();
                // A status value added to the enum without a case here throws when the text is
                // read; GetRangeStatusColorTag and GetStatusTooltip follow the same rule.
                default:
                    throw new NotImplementedException();
            }
        }

        private string GetSignalQualityText()
        {
            // Quality is the inverse of the residual, clamped and then rounded to a whole number:
            // a residual of 12.4 gives 87.6, shown as 88; a residual of 130 gives -30, clamped to
            // 0; a residual of -5 gives 105, clamped to 100.
            var signalQuality = (float)Precision.Round(Mathf.Clamp(100 - _latestEmfResidualPercent, 0f, 100f), 0);
            // Produces text of the form "<quality description> (88%)".
            return $"{_residualQuality.GetDescription()} ({signalQuality}%)";
        }

        private UIColorTags GetRangeStatusColorTag()
        {
            switch (_signalStatus)
            {
                case CoilSignalStatus.SignalNone:
                    return UIColorTags.SignalNone;
                case CoilSignalStatus.Error:
                    return UIColorTags.SignalErrorPrimary;
                case CoilSignalStatus.SignalFound:
                case CoilSignalStatus.FlipUndecided:
                    return GetResidualQualityColor();
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Maps quality from best to worst onto success, warning, then two error shades; an unknown
        /// quality throws.
        /// </summary>
        private UIColorTags GetResidualQualityColor()
        {
            switch (_residualQuality)
            {
                case CoilResidualQuality.Excellent:
                    return UIColorTags.SignalSuccessPrimary;
                case CoilResidualQuality.Good:
                    return UIColorTags.SignalWarningPrimary;
                case CoilResidualQuality.Poor:
                    return UIColorTags.SignalErrorPrimary;
                case CoilResidualQuality.Disruptive:
                    return UIColorTags.SignalErrorSecondary;
                default:
                    throw new NotImplementedException();
            }
        }

        private string GetStatusTooltip()
        {
            switch (_signalStatus)
            {
                case CoilSignalStatus.SignalNone:
                    return "No Coil Pro EMF signal detected.";
                case CoilSignalStatus.Error:
                    return "The magnetic field strength is exceeding the sensor limit, possibly due to proximity to Coil Pro, a Smartglove hub or other electrical interference.";
                case CoilSignalStatus.FlipUndecided:
                    return $"The Coil Pro position has not yet been fully determined. Move your hands around in a spot with good signal quality.";
                case CoilSignalStatus.SignalFound:
                    return "Indicates the quality and accuracy of the Coil Pro signal.";
                default:
                    throw new NotImplementedException();
            }
        }

        private string GetDebugText()
        {
            // Returning null rather than text is what ShowDebugText checks to hide the debug line.
            if (!HideFeaturesManager.liveInputDebugInfo.isVisible.Value)
                return null;
            return $"Flip decided: {value.IsCoilProSensorEmfFlipDecided()}\n" +
                   $"Position trust: {value.GetCoilProSensorPositionTrust():F2}";
        }
    }
}
