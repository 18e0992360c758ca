/*
 * Presents a live input action in the outliner and links it to an actor, a Coil Pro and a device
 * that may allow custom names. AttachCoil and DetachCoil also edit the coil's AffectedInputDevices
 * list, keeping both sides of that link in step, while pairing changes only this side. Every state
 * change raises the item's update notification, and selecting the input also selects its paired
 * actor and coil.
 */
using DeviceLibrary.Helpers;
using System;
using Entities;
using Entities.Animation.Actions.LiveActions;
using DeviceLibrary;
using StudioRuntimes.JalvorixDevices;
using Studio2.Scripts.Utilities;
using StudioRuntimes.Utilities;
using Assets.Studio2.Scripts.UI.DragAndDrop;

namespace Assets.Studio2.Scripts.Views.SceneView
{
	public class UILiveInput : UIInputDeviceBase
    {
		public bool HasPairedActor => PairedActor != null;
		public bool HasAttachedCoilPro => AttachedCoil != null;
		public bool HasAttachedCoilProSignal { get; private set; }
        public bool IsSavingNewName { get; private set; }
        public bool CanBeRenamed { get; private set; }
        public string UserDefinedName { get; private set; }
        public UIActor PairedActor { get; private set; }
		public UICoilDevice AttachedCoil { get; private set; }
        public DragAndDropSenderInitializationArgs SenderInitializationArgs { get; }

        public event EventHandler<bool> onCanBeRenamedUpdated;

		public UILiveInput(
            BaseLiveAction liveAction,
            DragAndDropSenderInitializationArgs senderInitializationArgs
        ) : base(
            liveAction,
            DeviceLibraryHelper.GetInputDevice(liveAction, true)
        )
        {
            SetName(InputDeviceUtilities.GetDisplayName(liveAction, true));

            SenderInitializationArgs = senderInitializationArgs;
        }

        public void SetCanBeRenamed(IJalvorixDevice device)
        {
            // A null device gives no rename support and a null stored name; the dedicated event
            // fires before the general update.
            CanBeRenamed = device?.SupportsCustomName ?? false;
            UserDefinedName = device?.DisplayName;
            onCanBeRenamedUpdated?.Invoke(this, CanBeRenamed);
            RaiseOnValueUpdated();
        }

        public void PairActor(UIActor entity)
		{
			PairedActor = entity;
			RaiseOnValueUpdated();
		}

		public void UnpairActor()
		{
			PairedActor = null;
			RaiseOnValueUpdated();
		}

		public void AttachCoil(UICoilDevice coil)
		{
			// Re-attaching the same coil returns early, which keeps this input from being listed
			// twice in that coil's list.
			if (AttachedCoil == coil)
			{
				return;
			}

			// Removing this input from the previous coil first keeps it in at most one coil's
			// list.
			AttachedCoil?.AffectedInputDevices.Remove(this);
			AttachedCoil = coil;
			AttachedCoil.AffectedInputDevices.Add(this);
			RaiseOnValueUpdated();
		}

		public void DetachCoil()
		{
			if (AttachedCoil == null)
			{
				return;
			}
			AttachedCoil.AffectedInputDevices.Remove(this);

            AttachedCoil = null;

            RaiseOnValueUpdated();
		}

		public void SetHasCoilSignal(bool hasSignal)
		{
			HasAttachedCoilProSignal = hasSignal;
			RaiseOnValueUpdated();
		}

		public override string GetRenameInitialValue()
		{
			// Null if SetCanBeRenamed has not been called or was given null.
			return UserDefinedName;
		}

		public override System.Collections.Generic.HashSet<ISceneOutlinerItem> GetSecondarySelections()
		{
			var result = base.GetSecondarySelections();

			if (HasPairedActor)
			{
				result.Add(PairedActor);
			}

			if (HasAttachedCoilPro)
			{
				result.Add(AttachedCoil);
			}

			return result;
		}

		public override string GetInfoText()
		{
			// Paired and attached with signal gives "Paired to <b>name</b>" then "Attached to
			// connected Coil Pro"; with neither it returns an empty string, not the null the base
			// device class returns.
			string result = "";

			if (HasPairedActor)
			{
				result += $"Paired to <b>{PairedActor.Name}</b>\n";
			}

			if (HasAttachedCoilPro)
			{
				result += $"Attached to {(HasAttachedCoilProSignal ? "connected" : "disconnected")} Coil Pro";
			}

			return result;
		}
    }
}
