/*
 * Declares how the live input components of a scene's world are found for pairing. It also
 * declares how they are paired with or unpaired from a NewtonComponent actor, one device type or
 * all at once.
 */
using System.Collections.Generic;
using DeviceLibrary;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Persistence;

namespace StudioRuntimes.Managers
{
    /// <summary>Pairs the live inputs of a scene with its actors.</summary>
    public interface IInputPairingManager
    {
        bool HasAnyPairableInputDevice(World world);
        /// <summary>
        /// Keys are the shown device names, so callers get the choices sorted by name.
        /// </summary>
        SortedDictionary<string, BaseLiveInputComponent> GetPairableDevicesOfType(InputDeviceTypes deviceType, World world);
        List<BaseLiveInputComponent> PairLiveInputWithActor(IStudioScene scene, NewtonComponent actor, BaseLiveInputComponent liveInput, bool autoPairConnectedDevices);
        void UnpairDeviceTypeFromActor(InputDeviceTypes deviceType, IStudioScene scene, NewtonComponent actor, bool autoPairConnectedDevices);
        void UnpairAllInputDevicesFromActor(IStudioScene scene, NewtonComponent actor);
    }
}
