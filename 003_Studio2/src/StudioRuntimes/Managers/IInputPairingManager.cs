using System.Collections.Generic;
using DeviceLibrary;
using Entities;
using Entities.Components;
using StudioRuntimes.JalvorixDevices;

namespace StudioRuntimes.Managers
{
    /// <summary>Pairs the live input devices of the active scene with its actors.</summary>
    public interface IInputPairingManager
    {
        bool HasAnyPairableInputDevice();
        List<IJalvorixDevice> GetPairableDevicesOfType(InputDeviceTypes deviceType);
        void PairLiveInputWithActor(NewtonComponent actor, IJalvorixDevice device);
        void UnpairDeviceTypeFromActor(NewtonComponent actor, InputDeviceTypes deviceType);
        void UnpairAllInputDevicesFromActor(NewtonComponent actor);
    }
}
