/*
 * Listens in the constructor to both the Wi-Fi and USB managers' connect and disconnect events and
 * adds the devices the Wi-Fi manager already knows. A device is keyed by its DeviceId, and
 * _connections records which links carry it, so a device on both USB and Wi-Fi is one entry: it is
 * added on its first link and removed only when its last link goes, while the links in between
 * only raise RaiseDeviceTypeChanged. Adding or removing a device updates _deviceList, marks its
 * live inputs in every open scene, refreshes the glove-to-coil links and then raises
 * onAnyDeviceAddedOrRemoved. Scenes loaded later get live inputs for every listed device.
 */
using Entities.Abstractions.Generics;
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceLibrary;
using DeviceLibrary.Interfaces;
using DeviceLibrary.Models;
using DeviceLibrary.USB;
using DeviceLibrary.WiFi;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Helper;
using EntityTypes;
using Stubs.DeviceService;
using StudioRuntimes.JalvorixDevices;

namespace StudioRuntimes.Managers
{
    /// <summary>The devices seen over USB and Wi-Fi. Each connected device is a live input of every open scene (an
    /// entity with the device's live input component), live while the device is connected.</summary>
    public class JalvorixDeviceManager : IJalvorixDeviceManager
    {
        private readonly USBManager _usbManager;
        private readonly ISceneManager _sceneManager;
        /// <summary>
        /// Devices by DeviceId; read and written only under _lock.
        /// </summary>
        private readonly Dictionary<string, JalvorixDevice> _devices = new Dictionary<string, JalvorixDevice>();
        /// <summary>
        /// The links each known device is on; a device leaves _devices when its set empties.
        /// </summary>
        private readonly Dictionary<string, HashSet<ConnectionType>> _connections = new Dictionary<string, HashSet<ConnectionType>>();
        /// <summary>
        /// Guards both dictionaries; list, scene and event work is done after it is released.
        /// </summary>
        private readonly object _lock = new object();

        public event EventHandler<DeviceAddedRemovedArgs> onAnyDeviceAddedOrRemoved;

        public IMotionEngine MotionEngine { get; }

        private readonly EventList<IJalvorixDevice> _deviceList = new EventList<IJalvorixDevice>();

        /// <summary>The connected devices, as a list the device views follow.</summary>
        public IReadOnlyEventList<IJalvorixDevice> Devices => _deviceList;

        /// <summary>
        /// Counts the event list, which follows _devices.
        /// </summary>
        public bool HasAnyDevices => Devices.Count > 0;

        public JalvorixDeviceManager(WiFiManager wifiManager, USBManager usbManager, ISceneManager sceneManager)
        {
            _usbManager = usbManager;
            _sceneManager = sceneManager;
            MotionEngine = wifiManager.MotionEngineListener;
            wifiManager.onDeviceConnected += d => Add(d, ConnectionType.WiFi);
            wifiManager.onDeviceDisconnected += d => Remove(d, ConnectionType.WiFi);
            usbManager.onDeviceConnected += d => Add(d, ConnectionType.USB);
            usbManager.onDeviceDisconnected += d => Remove(d, ConnectionType.USB);
            // A device that connects between subscribing and this loop passes through Add twice;
            // the second call finds it in _devices and only raises RaiseDeviceTypeChanged.
            foreach (SimulatedDevice device in wifiManager.Devices)
                Add(device, ConnectionType.WiFi);
            // Handler for scenes loaded after construction; scenes already open get their inputs
            // through Add.
            sceneManager.onSceneLoaded += (_, scene) => AddLiveInputs(scene);
        }

        /// <summary>
        /// The file name is the kind's name plus "_hub"; with no matching firmware file the default
        /// version is returned.
        /// </summary>
        public FirmwareVersion GetLatestSmartgloveFirmwareVersion() =>
            FirmwareFile.Latest(_usbManager.firmwareFolder, SimulatedDeviceKind.GloveLeft + "_hub")?.version ?? default;

        public FirmwareVersion GetLatestSmartgloveV2FirmwareVersion() =>
            FirmwareFile.Latest(_usbManager.firmwareFolder, "SmartgloveV2_hub")?.version ?? default;

        public FirmwareVersion GetLatestCoilFirmwareVersion() =>
            FirmwareFile.Latest(_usbManager.firmwareFolder, SimulatedDeviceKind.CoilPro + "_hub")?.version ?? default;

        public bool TryGetJalvorixDevice(BaseLiveAction liveAction, out IJalvorixDevice device)
        {
            device = null;
            // A null action, or one without a live input component, gives false with a null
            // device.
            string deviceId = liveAction?.GetLiveInputComponent<BaseLiveInputComponent>()?.DeviceID;
            return deviceId != null && TryGetDevice(deviceId, out device);
        }

        public bool TryGetDevice(string deviceId, out IJalvorixDevice device)
        {
            lock (_lock)
            {
                bool found = _devices.TryGetValue(deviceId, out JalvorixDevice known);
                device = known;
                return found;
            }
        }

        /// <summary>
        /// Casts to JalvorixDevice to reach its underlying device, so it expects a device from this
        /// manager.
        /// </summary>
        public void SetRingLed(IJalvorixDevice device, byte r, byte g, byte b) => ((JalvorixDevice)device).device.SetRingLed(r, g, b);

        /// <summary>The live input component of the device in the active scene.</summary>
        public BaseLiveInputComponent FindLiveInput(string deviceId) =>
            _sceneManager.GetActiveIStudioScene()?.world.GetComponents<BaseLiveInputComponent>().FirstOrDefault(c => c.DeviceID == deviceId);

        private void Add(SimulatedDevice simulated, ConnectionType connectionType)
        {
            JalvorixDevice device;
            lock (_lock)
            {
                // The link set is created on a device's first link.
                if (!_connections.TryGetValue(simulated.DeviceId, out HashSet<ConnectionType> links))
                    _connections[simulated.DeviceId] = links = new HashSet<ConnectionType>();
                links.Add(connectionType);
                // A known device gaining a second link is not added again: no list entry, scene
                // change or added event.
                if (_devices.TryGetValue(simulated.DeviceId, out device))
                {
                    device.RaiseDeviceTypeChanged(connectionType, true);
                    return;
                }
                // FindLiveInput is passed as a delegate, so the device looks up its component in
                // whichever scene is active when asked.
                _devices[simulated.DeviceId] = device = new JalvorixDevice(simulated, FindLiveInput, _usbManager);
            }
            // From here on the lock is released; the list and scenes are updated after the
            // dictionaries.
            _deviceList.Add(device);
            foreach (IStudioScene scene in OpenScenes())
            {
                AddLiveInput(scene, device);
                UpdateGloveCoilViews(scene);
            }
            // The event carries the link that brought the device.
            onAnyDeviceAddedOrRemoved?.Invoke(this, new DeviceAddedRemovedArgs(device, true, connectionType));
        }

        private void Remove(SimulatedDevice simulated, ConnectionType connectionType)
        {
            JalvorixDevice device;
            lock (_lock)
            {
                // A device with no link set still falls through to the removal from _devices.
                if (_connections.TryGetValue(simulated.DeviceId, out HashSet<ConnectionType> links))
                {
                    links.Remove(connectionType);
                    // For a device on USB and Wi-Fi, unplugging USB leaves {WiFi}, so the device
                    // stays and only its link change is raised.
                    if (links.Count > 0)
                    {
                        if (_devices.TryGetValue(simulated.DeviceId, out device))
                            device.RaiseDeviceTypeChanged(connectionType, false);
                        return;
                    }
                    _connections.Remove(simulated.DeviceId);
                }
                // A device not in _devices raises nothing.
                if (!_devices.Remove(simulated.DeviceId, out device))
                    return;
            }
            _deviceList.Remove(device);
            foreach (IStudioScene scene in OpenScenes())
            {
                // Inputs are marked not live, not deleted, so a reconnect finds the same entity
                // through AddLiveInput.
                foreach (BaseLiveInputComponent input in scene.world.GetComponents<BaseLiveInputComponent>().Where(c => c.DeviceID == device.DeviceID))
                    input.IsLive = false;
                UpdateGloveCoilViews(scene);
            }
            onAnyDeviceAddedOrRemoved?.Invoke(this, new DeviceAddedRemovedArgs(device, false, connectionType));
        }

        /// <summary>
        /// Only a SceneManager exposes its open scenes; with any other ISceneManager no scene is
        /// touched, though the device list still changes.
        /// </summary>
        private IEnumerable<IStudioScene> OpenScenes() =>
            (_sceneManager as SceneManager)?.openScenes ?? Enumerable.Empty<IStudioScene>();

        private void AddLiveInputs(IStudioScene scene)
        {
            // The cast holds because only Add puts devices in _deviceList, and it adds
            // JalvorixDevice objects.
            foreach (JalvorixDevice device in Devices.Cast<JalvorixDevice>())
                AddLiveInput(scene, device);
            UpdateGloveCoilViews(scene);
        }

        /// <summary>Ties each live glove of the scene to a live Coil Pro (its own while live, else the scene's first) and passes
        /// on what the glove's live data says of the coil field: the signal, and the residual of its location solve.</summary>
        private void UpdateGloveCoilViews(IStudioScene scene)
        {
            // The first live Coil Pro in the scene, or null when none is live.
            CoilProComponent coilPro = scene.world.GetComponents<CoilProComponent>().FirstOrDefault(c => c.IsLive);
            foreach (SmartglovesComponent glove in scene.world.GetComponents<SmartglovesComponent>().Where(g => g.IsLive))
            {
                // Only a glove for which IsCoilProAvailable is false gets this coil; the others
                // keep what they have.
                if (coilPro != null && !glove.IsCoilProAvailable())
                    glove.AssignCoilPro(coilPro);
                // The residual is null when the glove's device is not known here or the service
                // gives none.
                float? residual = TryGetDevice(glove.DeviceID, out IJalvorixDevice device) ? DeviceService.Instance.GloveCoilResidual(((JalvorixDevice)device).device) : null;
                // SignalFound needs both a residual and an available coil; anything else is
                // SignalNone.
                glove.CoilSignalStatus = residual != null && glove.IsCoilProAvailable() ? CoilSignalStatus.SignalFound : CoilSignalStatus.SignalNone;
                // A null residual leaves the glove's last residual in place.
                glove.CoilResidual = residual.GetValueOrDefault(glove.CoilResidual);
            }
        }

        /// <summary>Makes the device's live input entity live in the scene, adding it when the scene has none.</summary>
        private static void AddLiveInput(IStudioScene scene, JalvorixDevice device)
        {
            // An existing input with the same DeviceID is reused, so reconnects and scene reloads
            // add no second entity.
            BaseLiveInputComponent input = scene.world.GetComponents<BaseLiveInputComponent>().FirstOrDefault(c => c.DeviceID == device.DeviceID);
            if (input == null)
            {
                var entity = new Entity(device.DisplayName);
                // Any kind not listed gets a face capture component.
                input = device.device.Kind switch
                {
                    SimulatedDeviceKind.Suit => entity.AddComponent<BodyCaptureComponent>(),
                    SimulatedDeviceKind.GloveLeft => entity.AddComponent<SmartglovesComponent>(),
                    SimulatedDeviceKind.GloveRight => entity.AddComponent<SmartglovesComponent>(),
                    SimulatedDeviceKind.CoilPro => entity.AddComponent<CoilProComponent>(),
                    SimulatedDeviceKind.Golem => entity.AddComponent<GolemComponent>(),
                    _ => entity.AddComponent<FaceCaptureComponent>(),
                };
                if (input is SmartglovesComponent glove)
                    glove.IsRight = device.device.Kind == SimulatedDeviceKind.GloveRight;
                if (input is CoilProComponent)
                    entity.AddComponent<AnimatableComponent>(); // the outliner's Coil Pro row finds its live action and visibility through it
                input.DeviceID = device.DeviceID;
                // Child entities are named and typed by index 0 up to SensorCount minus 1, with
                // sensorType holding the index.
                for (var sensor = 0; sensor < device.device.SensorCount; sensor++) // its sensors, kept with the scene for the diagnostics of its takes
                {
                    var sensorEntity = new Entity($"Sensor {sensor}");
                    sensorEntity.AddComponent<MCUSensorComponent>().sensorType = (byte)sensor;
                    entity.AddChild(sensorEntity);
                }
                // The entity, with its sensor children, is added to the scene as a root.
                scene.world.AddEntityAsRoot(entity);
            }
            // Runs for new and reused inputs alike, so a reconnected device's input becomes live
            // again.
            input.IsLive = true;
        }
    }
}
