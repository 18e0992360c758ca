/*
 * Shared base for input-device outliner items. The constructor derives the device type, small icon
 * and diagnostics flag from the given device value once, and they stay fixed for the item's
 * lifetime because they are get-only. Only the live state changes afterwards, through SetIsLive,
 * which also raises the update notification.
 */
using DeviceLibrary.Helpers;
using Entities;
using DeviceLibrary;
using StudioRuntimes.JalvorixDevices;
using Studio2.Scripts.Utilities;
using StudioRuntimes.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public abstract class UIInputDeviceBase : BaseSceneOutlinerItem
    {
        public bool IsLive { get; protected set; }

        public InputDevices InputDevice { get; }
        public InputDeviceTypes DeviceType { get; }
        public bool HasDiagnostics { get; }
        /// <summary>
        /// Replaces the base icon with the device-specific sprite chosen in the constructor.
        /// </summary>
        public override Sprite Icon { get; }

        public UIInputDeviceBase(
            ISceneElement sceneElement,
            InputDevices inputDevice
        ) : base(sceneElement)
        {
            InputDevice = inputDevice;
            DeviceType = DeviceLibraryHelper.GetInputDeviceType(InputDevice);
            Icon = InputDeviceUtilities.GetInputDeviceIcon(InputDevice, SpriteSizes.SMALL);
            HasDiagnostics = DeviceLibraryHelper.HasDeviceDiagnostics(InputDevice);
        }

        public void SetIsLive(bool isLive)
        {
            IsLive = isLive;
            RaiseOnValueUpdated();
        }

        public override string GetInfoText()
        {
            // base.GetInfoText() would give us the name of the device, <b>InputName</b>,
            // which we already display in the outliner. Doubling it up is pointless.
            return null;
        }
    }
}
