/*
 * Declares access to the devices the device service reports: a live, read-only event list of them
 * and an event when one is added or removed. It also declares lookups by id or by the live action
 * that drives a device, the newest firmware version per glove and Coil kind, and a ring LED colour
 * setter.
 */
using Entities.Abstractions.Generics;
using System;
using System.Collections.Generic;
using DeviceLibrary.Interfaces;
using DeviceLibrary.Models;
using Entities.Animation.Actions.LiveActions;
using StudioRuntimes.JalvorixDevices;

namespace StudioRuntimes.Managers
{
    /// <summary>The suits, gloves, Coil Pro devices and phone apps seen by the device service.</summary>
    public interface IJalvorixDeviceManager
    {
        event EventHandler<DeviceAddedRemovedArgs> onAnyDeviceAddedOrRemoved;
        IReadOnlyEventList<IJalvorixDevice> Devices { get; }
        bool HasAnyDevices { get; }
        IMotionEngine MotionEngine { get; }
        FirmwareVersion GetLatestSmartgloveFirmwareVersion();
        FirmwareVersion GetLatestSmartgloveV2FirmwareVersion();
        FirmwareVersion GetLatestCoilFirmwareVersion();
        bool TryGetJalvorixDevice(BaseLiveAction liveAction, out IJalvorixDevice device);
        bool TryGetDevice(string deviceId, out IJalvorixDevice device);
        void SetRingLed(IJalvorixDevice device, byte r, byte g, byte b);
    }
}
