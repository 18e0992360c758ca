/*
 * Specializes the device diagnostics entry for gloves. Sensor slots are keyed by glove sensor name
 * in a serialized dictionary, and incoming sensor data finds its slot by converting to that name.
 * On device initialization it decides whether to show a warning: only when the device reports a
 * SANE glove and its live gloves component reports coil pro available. Reset clears the warning,
 * and the warning's link opens a generic info popup.
 */
using System.Collections.Generic;
using System.Linq;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using Entities.Components.LiveInput;
using Entities.JalvorixCaptureTools.SensorHub.Smartglove;
using EntityTypes.LiveInputFrames;
using StudioRuntimes.JalvorixDevices;
using StudioRuntimes.Utilities;
using UnityEngine;
using Studio2.Scripts.UI.Elements;
using Jalvorix.Smartsuit.Studio;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class SmartgloveDiagnosticsEntry : DeviceDiagnosticsEntry
    {
        [SerializeField] private SerializedDictionary<SmartgloveMCUSensorName, DeviceSensorEntry> sensors = new SerializedDictionary<SmartgloveMCUSensorName, DeviceSensorEntry>();

        [SerializeField] public GameObject gloveContainer;
        public bool ShowSANEWarning { get; private set; }

        protected override List<DeviceSensorEntry> GetSensorEntries()
        {
            return sensors.Values.ToList();
        }

        protected override bool TryGetSensorEntry(IMCUSensorData sensor, out DeviceSensorEntry sensorEntry)
        {
            // Returns false when the sensor's converted name has no slot in the dictionary.
            return sensors.TryGetValue(DeviceLibraryHelper.GetSmartgloveSensorName(sensor), out sensorEntry);
        }

        protected override void InitializeDevice()
        {
            base.InitializeDevice();

            // A null device, live action or component counts as false, so the warning stays
            // hidden.
            var isSANE = Device?.IsSANESmartglove() ?? false;
            var isCoilPro = DeviceLiveAction?.GetLiveInputComponent<SmartglovesComponent>()?.IsCoilProAvailable() ?? false;

            ShowSANEWarning = isSANE && isCoilPro;
            RaiseOnValueChanged();
        }

        public override void ResetDiagnosticDevice()
        {
            base.ResetDiagnosticDevice();
            ShowSANEWarning = false;
            RaiseOnValueChanged();
        }

        public void OpenSANEInfoPopup()
        {
            FloatingPanel.OpenGenericPopup(GenericPopups.SMARTGLOVES_SANE_INFO);
        }
    }
}
