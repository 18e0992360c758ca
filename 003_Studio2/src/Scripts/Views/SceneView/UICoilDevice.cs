/*
 * Presents a Coil Pro device in the outliner, tracking its visibility, capture-space display,
 * inversion and floor height, plus the live inputs currently attached to it. The
 * AffectedInputDevices list is filled and emptied by UILiveInput.AttachCoil and DetachCoil, not by
 * this class, and selecting the coil also selects those inputs and their paired actors. Residual
 * volume settings are not stored here but read from player preferences on every access.
 */
using System.Collections.Generic;
using Entities;
using Entities.Helper;
using DeviceLibrary;
using StudioRuntimes;
using Studio2.Scripts.Utilities;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using StudioRuntimes.Utilities;
using Studio2.Scripts;
using Entities.Animation.Actions.LiveActions;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class UICoilDevice : UIInputDeviceBase, IHasTransformHandles, ISceneOutlinerItem
	{
		public List<UILiveInput> AffectedInputDevices { get; } = new List<UILiveInput>();
		public bool IsVisible { get; private set; }
		public bool IsCaptureSpaceVisible { get; private set; }
		public bool IsInverted { get; private set; }
		public float HeightFromFloor { get; private set; }
        public bool UsesCustomHeight { get; private set; }
        /// <summary>
        /// Falls back to a threshold of 0, hidden and the Full draw type when no residual volume
        /// state exists.
        /// </summary>
        public float ResidualVolumeThreshold => StudioRuntimeUnity.playerPrefs.CoilProResidualVolumeState?.Threshold ?? 0;
        public bool IsResidualVolumeVisible => StudioRuntimeUnity.playerPrefs.CoilProResidualVolumeState?.IsVisible ?? false;
        public VolumeDrawType ResidualVolumeDrawType => StudioRuntimeUnity.playerPrefs.CoilProResidualVolumeState?.DrawType ?? VolumeDrawType.Full;
        public UITransform Transform { get; private set; } = new();

        /// <summary>
        /// Fixing the device to CoilPro lets the base class derive the type, icon and diagnostics
        /// flag for it.
        /// </summary>
        public UICoilDevice(
            Entity coilEntity
        ) : base(
            coilEntity,
            InputDevices.CoilPro
        )
		{
		}

		public void SetIsCoilVisible(bool isVisible)
		{
			IsVisible = isVisible;
			RaiseOnValueUpdated();
		}

		/// <summary>
		/// This is to configure the universal height option that allows the user
		/// to use a consistent height from the floor across multiple coils.
		/// </summary>
		/// <param name="state">Whether or not to use a custom height that applies to all coils.</param>
        public void SetUsesCustomHeight(bool state)
        {
            UsesCustomHeight = state;
            RaiseOnValueUpdated();
        }

        public void SetIsCoilCaptureSpaceVisible(bool isVisible)
		{
			IsCaptureSpaceVisible = isVisible;
			RaiseOnValueUpdated();
		}

		public void SetIsInverted(bool isInverted)
		{
			IsInverted = isInverted;
			RaiseOnValueUpdated();
		}

		public void SetCustomHeight(float height)
		{
			HeightFromFloor = height;
			RaiseOnValueUpdated();
		}

		public override HashSet<ISceneOutlinerItem> GetSecondarySelections()
		{
			// Results go into a set, so an actor paired with several inputs on this coil appears
			// once; two inputs, one of them paired, add three items to the base selections.
			var result = base.GetSecondarySelections();

			foreach (var device in AffectedInputDevices)
			{
				result.Add(device);

				if (device.HasPairedActor)
				{
					result.Add(device.PairedActor);
				}
			}

			return result;
		}
	}
}
