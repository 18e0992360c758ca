/*
 * Finds the live inputs in a world that no actor has paired, classifies each by device type, and
 * pairs or unpairs them with an actor through IStudioScene calls. Every query recomputes the
 * unpaired set from all actors' paired devices, so results follow the world's current state.
 * Pairing returns every input it paired, the requested one first, so callers can track what
 * auto-pairing added.
 */
using System.Collections.Generic;
using System.Linq;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Persistence;
using StudioRuntimes.Exceptions;

namespace StudioRuntimes.Managers
{
    /// <summary>Pairs live inputs with actors through the scene's commands (so pairing is undoable). Face capture
    /// pairing needs the plan's face capture entitlement. With auto-pairing, pairing a suit also pairs the live gloves
    /// no actor has, and unpairing it unpairs the gloves.</summary>
    public class InputPairingManager : IInputPairingManager
    {
        private readonly ICommercialManager _commercialManager;
        private readonly IJalvorixDeviceManager _deviceManager;

        public InputPairingManager(ICommercialManager commercialManager, IJalvorixDeviceManager deviceManager)
        {
            _commercialManager = commercialManager;
            _deviceManager = deviceManager;
        }

        /// <summary>
        /// Any input that is not a glove, face capture or Coil Pro counts as a suit.
        /// </summary>
        public static InputDeviceTypes GetInputDeviceType(BaseLiveInputComponent input) => input switch
        {
            SmartglovesComponent glove => glove.IsRight ? InputDeviceTypes.RIGHT_HAND : InputDeviceTypes.LEFT_HAND,
            FaceCaptureComponent => InputDeviceTypes.FACECAP,
            CoilProComponent => InputDeviceTypes.COIL_PRO,
            _ => InputDeviceTypes.SUIT,
        };

        /// <summary>
        /// Coil Pro inputs alone do not count as a pairable device.
        /// </summary>
        public bool HasAnyPairableInputDevice(World world) => Pairable(world).Any(i => GetInputDeviceType(i) != InputDeviceTypes.COIL_PRO);

        public SortedDictionary<string, BaseLiveInputComponent> GetPairableDevicesOfType(InputDeviceTypes deviceType, World world)
        {
            var pairable = new SortedDictionary<string, BaseLiveInputComponent>();
            foreach (BaseLiveInputComponent input in Pairable(world).Where(i => GetInputDeviceType(i) == deviceType))
            {
                string shown = JalvorixDeviceHelper.GetDisplayName(input, _deviceManager, true);
                string name = shown;
                // Equal display names get a counter: three inputs shown as "Suit" become "Suit",
                // "Suit (2)" and "Suit (3)".
                for (int n = 2; pairable.ContainsKey(name); n++)
                    name = $"{shown} ({n})";
                pairable[name] = input;
            }
            return pairable;
        }

        public List<BaseLiveInputComponent> PairLiveInputWithActor(IStudioScene scene, NewtonComponent actor, BaseLiveInputComponent liveInput, bool autoPairConnectedDevices)
        {
            // Checked before anything is paired, so a refused face capture leaves the actor
            // unchanged.
            if (liveInput is FaceCaptureComponent && !_commercialManager.GetSelectedTeamEntitlementsOrDefault().AccessFaceCapture)
                throw new EntitlementAccessViolationException("Face capture is not part of the team's plan");

            var paired = new List<BaseLiveInputComponent> { liveInput };
            Pair(scene, actor, liveInput);
            // Only a BodyCaptureComponent input brings gloves along.
            if (autoPairConnectedDevices && liveInput is BodyCaptureComponent)
            {
                foreach (InputDeviceTypes hand in new[] { InputDeviceTypes.LEFT_HAND, InputDeviceTypes.RIGHT_HAND })
                {
                    // Pairable is recomputed for each hand, so inputs paired just before are
                    // skipped. Only a live glove qualifies, and the first one found for each hand
                    // is taken.
                    BaseLiveInputComponent glove = Pairable(scene.world).FirstOrDefault(i => i.IsLive && GetInputDeviceType(i) == hand);
                    if (glove == null)
                        continue;
                    Pair(scene, actor, glove);
                    paired.Add(glove);
                }
            }
            return paired;
        }

        public void UnpairDeviceTypeFromActor(InputDeviceTypes deviceType, IStudioScene scene, NewtonComponent actor, bool autoPairConnectedDevices)
        {
            switch (deviceType)
            {
                case InputDeviceTypes.LEFT_HAND:
                    scene.UnpairNewtonFromLeftSmartglove(actor);
                    break;
                case InputDeviceTypes.RIGHT_HAND:
                    scene.UnpairNewtonFromRightSmartglove(actor);
                    break;
                case InputDeviceTypes.FACECAP:
                    scene.UnpairNewtonFromFaceCapture(actor);
                    break;
                // SUIT, COIL_PRO and any other type land here and unpair the body capture. The
                // gloves follow only with auto-pairing, matching PairLiveInputWithActor.
                default:
                    scene.UnpairNewtonFromBodyCapture(actor);
                    if (autoPairConnectedDevices)
                    {
                        scene.UnpairNewtonFromLeftSmartglove(actor);
                        scene.UnpairNewtonFromRightSmartglove(actor);
                    }
                    break;
            }
        }

        /// <summary>
        /// Calls all four unpair methods whatever the actor has paired.
        /// </summary>
        public void UnpairAllInputDevicesFromActor(IStudioScene scene, NewtonComponent actor)
        {
            scene.UnpairNewtonFromBodyCapture(actor);
            scene.UnpairNewtonFromLeftSmartglove(actor);
            scene.UnpairNewtonFromRightSmartglove(actor);
            scene.UnpairNewtonFromFaceCapture(actor);
        }

        private static void Pair(IStudioScene scene, NewtonComponent actor, BaseLiveInputComponent input)
        {
            // Each case passes the input as its concrete type, so overload resolution selects the
            // PairNewtonWithInputDevice for gloves, face capture or any other input.
            switch (input)
            {
                case SmartglovesComponent glove:
                    scene.PairNewtonWithInputDevice(actor, glove);
                    break;
                case FaceCaptureComponent face:
                    scene.PairNewtonWithInputDevice(actor, face);
                    break;
                default:
                    scene.PairNewtonWithInputDevice(actor, input);
                    break;
            }
        }

        /// <summary>The world's live inputs that no actor has paired.</summary>
        private static IEnumerable<BaseLiveInputComponent> Pairable(World world)
        {
            // Gathers every actor's paired devices once per call, so the filter below costs one
            // set lookup per input.
            var paired = new HashSet<BaseLiveInputComponent>(world.GetComponents<NewtonComponent>().SelectMany(n => n.GetPairedDevices()));
            return world.GetComponents<BaseLiveInputComponent>().Where(i => !paired.Contains(i));
        }
    }
}
