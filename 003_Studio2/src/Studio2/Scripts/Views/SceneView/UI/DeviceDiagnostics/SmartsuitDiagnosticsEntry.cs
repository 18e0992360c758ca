/*
 * Specializes the device diagnostics entry for suits. It provides sensor slots keyed by suit
 * sensor type, hides hand sensor slots on suits that take gloves, tracks and toggles boost mode,
 * and shows a CPU solver health readout with a hover tooltip. Each sensors update also reads the
 * solver quality from the live action and feeds it to a performance indicator. When the quality
 * changes, it refreshes an open tooltip and raises a change. The tooltip hook's open and close
 * events hand the tooltip panel to this entry and take it back, and Awake and OnDestroy pair those
 * subscriptions.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Exceptions;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using Entities.Animation.Actions;
using Entities.Animation.Actions.LiveActions;
using Entities.JalvorixCaptureTools.SensorHub.SmartsuitPro;
using EntityTypes.LiveInputFrames;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.UI.MessageBox;
using StudioRuntimes.Utilities;
using Jalvorix.Smartsuit.Studio;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class SmartsuitDiagnosticsEntry : DeviceDiagnosticsEntry
    {
        [SerializeField] private SerializedDictionary<SmartsuitMCUSensorType, DeviceSensorEntry> sensors = new SerializedDictionary<SmartsuitMCUSensorType, DeviceSensorEntry>();
        [SerializeField] private FloatingPanelHookOnRequest cpuSolverTooltipHook;

        [SerializeField] private DeviceSensorEntry leftHandSensor;
        [SerializeField] private DeviceSensorEntry rightHandSensor;

        /// <summary>
        /// These are fixed labels: the displayed rate follows the device's boost flag, not a
        /// measured frame rate.
        /// </summary>
        private const string NO_BOOST_MODE_FPS_TEXT = "100 fps";
        private const string BOOST_MODE_FPS_TEXT = "200 fps";

        /// <summary>
        /// The last solver quality seen. It starts at 0, so before any update the readout shows 0%
        /// and is classified Bad.
        /// </summary>
        private int _cpuSolverHealthPercent;
        /// <summary>
        /// True while an async toggle is in flight, which turns IsBoostModeToggleable false.
        /// </summary>
        private bool _isBoostModeBeingToggled;

        private readonly DevicePerformanceIndicator _cpuSolverPerformanceIndicator = new DevicePerformanceIndicator(DevicePerformanceTypes.CpuSolver);
        private DeviceLivePerformanceTooltipPanel _cpuSolverTooltipPanel;

        /// <summary>
        /// Glove-ready suits use gloves for the hands, so the separate hand sensor slots are
        /// hidden.
        /// </summary>
        private bool _isGloveReadySuit => Device.InputDevice == InputDevices.SmartsuitPro2Gloves;

        protected override void Awake()
        {
            base.Awake();

            cpuSolverTooltipHook.onPanelOpened += CpuSolverTooltipHook_onPanelOpened;
            cpuSolverTooltipHook.onPanelClosed += CpuSolverTooltipHook_onPanelClosed;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            cpuSolverTooltipHook.onPanelOpened -= CpuSolverTooltipHook_onPanelOpened;
            cpuSolverTooltipHook.onPanelClosed -= CpuSolverTooltipHook_onPanelClosed;
        }

        private void CpuSolverTooltipHook_onPanelOpened(object sender, Jalvorix.Smartsuit.Studio.FloatingPanel e)
        {
            _cpuSolverTooltipPanel = e as DeviceLivePerformanceTooltipPanel;

            // Refreshes the indicator before handing it over so the tooltip opens showing the
            // current percent.
            _cpuSolverPerformanceIndicator.UpdateIndicatorPerformancePercent(_cpuSolverHealthPercent);
            _cpuSolverTooltipPanel.SetPanelData(_cpuSolverPerformanceIndicator);
        }

        private void CpuSolverTooltipHook_onPanelClosed(object sender, Jalvorix.Smartsuit.Studio.FloatingPanel e)
        {
            // Dropping the reference stops UpdateDeviceCpuSolverHealth from pushing data to a
            // closed panel.
            _cpuSolverTooltipPanel = null;
        }

        protected override List<DeviceSensorEntry> GetSensorEntries()
        {
            return sensors.Values.ToList();
        }

        protected override void InitializeDevice()
        {
            base.InitializeDevice();

            // With no device, initialization stops after the base work, skipping the type check
            // and slot toggling.
            if (Device == null)
                return;

            //If the suit isn't a smartsuit, throw an exception
            if (Device.InputDeviceGeneric != InputDevices.SmartSuit)
                throw new InvalidCastException($"Expected type {InputDevices.SmartSuit}; is {Device.InputDeviceGeneric}. {Device.LogInfo}");
            
            // For example, a SmartsuitPro2Gloves suit deactivates both hand slots, and any other
            // suit shows them.
            leftHandSensor.gameObject.SetActive(!_isGloveReadySuit);
            rightHandSensor.gameObject.SetActive(!_isGloveReadySuit);

            _cpuSolverPerformanceIndicator.UpdateIndicatorPerformancePercent(_cpuSolverHealthPercent);
        }

        protected override void UpdateSensorsData(IMCUSensorData[] sensorsList)
        {
            // The base runs first so sensor slots update before the solver readout.
            base.UpdateSensorsData(sensorsList);

            UpdateDeviceCpuSolverHealth();
        }

        protected override bool TryGetSensorEntry(IMCUSensorData sensor, out DeviceSensorEntry sensorEntry)
        {
            return sensors.TryGetValue(DeviceLibraryHelper.GetSmartsuitSensorName(sensor), out sensorEntry);
        }

        private void UpdateDeviceCpuSolverHealth()
        {
            // Only a suit live action carries a solver rate; with any other action the readout
            // keeps its last value.
            if (DeviceLiveAction is not SmartsuitProLiveAction smartsuitLiveAction)
                return;

            // An unchanged quality skips the indicator update and the change notification, so the
            // UI refreshes only on a change.
            if (_cpuSolverHealthPercent == smartsuitLiveAction.solverRate.quality)
                return;

            _cpuSolverHealthPercent = smartsuitLiveAction.solverRate.quality;

            _cpuSolverPerformanceIndicator.UpdateIndicatorPerformancePercent(_cpuSolverHealthPercent);
            // Pushed only while the panel is visible; a hidden panel gets fresh data when it next
            // opens.
            if (_cpuSolverTooltipPanel != null && _cpuSolverTooltipPanel.IsVisible)
                _cpuSolverTooltipPanel.SetPanelData(_cpuSolverPerformanceIndicator);

            RaiseOnValueChanged();
        }

        private void IsBoostModeBeingToggled(bool beingToggled)
        {
            _isBoostModeBeingToggled = beingToggled;
            RaiseOnValueChanged();
        }

        public bool HasDeviceBoostMode
        {
            get { return Device?.SupportsBoostMode ?? false; }
        }

        public bool IsBoostModeEnabled
        {
            get { return Device?.IsBoostModeEnabled ?? false; }
        }

        public bool IsBoostModeToggleable
        {
            // Also false while the UI context manager reports that the current state blocks
            // actions.
            get { return !_isBoostModeBeingToggled && !StudioUIManager.uiContextManager.BlockActionInStates(false, false, false, false); }
        }

        public string DeviceFpsCount
        {
            get { return IsBoostModeEnabled ? BOOST_MODE_FPS_TEXT : NO_BOOST_MODE_FPS_TEXT; }
        }

        public string CpuSolverHealthPercentLabel
        {
            get { return $"{_cpuSolverHealthPercent}%"; }
        }

        public Color CpuSolverHealthLabelColor
        {
            get { return _cpuSolverPerformanceIndicator.contentColor; }
        }

        /// <summary>
        /// Because this is async void, callers cannot observe failures, so every exception is
        /// caught here. Error-code exceptions show their own message, and anything else shows the
        /// boost mode failure code. The finally block clears the in-flight flag on every outcome so
        /// the toggle becomes usable again.
        /// </summary>
        public async void ToggleBoostMode()
        {
            try
            {
                IsBoostModeBeingToggled(true);
                // Requests the opposite of the boost flag as read when the call starts.
                await InputDeviceUtilities.SetBoostModeEnabled(Device, !IsBoostModeEnabled, MixPanelTrackingManager);
            }
            catch (ErrorCodeException ex)
            {
                ErrorPopupPanel.ShowMessage(ex, transform);
            }
            catch (Exception ex)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_BOOST_MODE_TOGGLED_FAILED, ex, transform);
            }
            finally
            {
                IsBoostModeBeingToggled(false);
            }
        }

        public void OpenCpuSolverTooltip()
        {
            // The tooltip opens only while live data is shown.
            if (!ShowLiveData)
                return;

            cpuSolverTooltipHook.GrabControl();
        }

        public void CloseCpuSolverTooltip()
        {
            cpuSolverTooltipHook.ClosePanel();
        }
    }
}
