/*
 * Defines the items the scene outliner displays for scene elements. BaseSceneOutlinerItem holds
 * the name, guid, type, icon, context menu and interactable flag. Each of its setters raises
 * onValueUpdated so a view can redraw. UIActor adds paired live input slots, an attached coil, a
 * retarget target, visibility and camera follow. UIClip wraps an IClipPlayer with its clip
 * motions, folder, export selection and active state. GetInfoText and GetSecondarySelections are
 * virtual, and the subclasses extend the base result. Updates chain upward: a clip motion update
 * re-raises on its clip, and a retarget target update re-raises on its actor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using CommunityToolkit.Mvvm.Messaging;
using DeviceLibrary;
using Entities;
using Entities.Animation.ClipPlayer;
using Entities.Components.LiveInput;
using Entities.Extensions;
using Entities.Helper;
using Entities.Helper.Enums;
using EntitiesExporters.Export;
using StudioRuntimes.Utilities;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.Utilities;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public abstract class BaseSceneOutlinerItem : ISceneOutlinerItem
    {
        /// <summary>
        /// onValueUpdated is raised by every setter in this file, except SetCannotExportReason when
        /// asked not to and the context menu change, which has its own event.
        /// </summary>
        public event EventHandler onValueUpdated;
        public event EventHandler onContextMenuUpdated;
        public event EventHandler onStartRenameRequested;
        
        public string Name { get; private set; }
        public Guid Guid { get; }
        public SceneElementType ItemType { get; }
        public virtual UnityEngine.Sprite Icon { get; }

        public List<IContextMenuItem> ContextMenuItems { get; } = new();
        public bool IsInteractable { get; private set; } = true;

        /// <summary>
        /// The type is derived from the scene element, and the icon is looked up by that type in
        /// the icon config. Name and guid are copied at construction.
        /// </summary>
        public BaseSceneOutlinerItem(ISceneElement sceneElement)
        {
            Name = sceneElement.name;
            Guid = sceneElement.guid;
            ItemType = StudioSceneHelper.GetSceneElementType(sceneElement);
            Icon = StudioIconManager.Config.SceneEntryTypes[ItemType];
        }

        public void RaiseOnValueUpdated()
        {
            onValueUpdated?.Invoke(this, EventArgs.Empty);
        }
        
        public void RaiseOnContextMenuUpdated()
        {
            onContextMenuUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Changes only this item's displayed name and notifies listeners.
        /// </summary>
        public void SetName(string name)
        {
            Name = name;
            RaiseOnValueUpdated();
        }

        /// <summary>
        /// Supplies the starting text for a rename edit. The base returns the current Name.
        /// </summary>
        public virtual string GetRenameInitialValue()
        {
            return Name;
        }

        public void RaiseOnStartRenameRequested()
        {
            onStartRenameRequested?.Invoke(this, EventArgs.Empty);
        }

        public void SetIsInteractable(bool isInteractable)
        {
            IsInteractable = isInteractable;
            RaiseOnValueUpdated();
        }

        /// <summary>
        /// Builds rich text with &lt;b&gt; tags. Sections are added only when this item implements
        /// the matching interface.
        /// </summary>
        public virtual string GetInfoText()
        {
            string infoText = $"Asset type: <b>{ItemType.GetDescription()}</b>";

            if (this is IHasMetadata iHasMetadata)
            {
                // CreatedAt holds Unix milliseconds. It is converted to local time and shown in
                // short date format "d", next to a relative "time ago" text.
                DateTime createdDateTime = TimeHelper.UnixTimeInMillisecondsToDateTime(iHasMetadata.AssetMetadata.CreatedAt).ToLocalTime();
                infoText += $"\nCreated <b>{TimeHelper.GetTimeAgo(iHasMetadata.AssetMetadata.CreatedAt)}</b> ({createdDateTime:d})" +
                            $"\u000Bby {iHasMetadata.AssetMetadata.CreatedBy}";

                infoText += $"\nLast modified <b>{TimeHelper.GetTimeAgo(iHasMetadata.AssetMetadata.LastModified)}</b>";
            }

            if (this is IHasVisibilityState iHasVisibilityState)
            {
                infoText += $"\nVisibility: <b>{iHasVisibilityState.VisibilityState.GetDescription()}</b>";
            }

            if (this is IRetargetable iRetargetable && iRetargetable.IsRetargeted)
            {
                infoText += $"\nRetargeted to <b>{iRetargetable.RetargetedTo.Name}</b>";
            }

            return infoText;
        }

        /// <summary>
        /// Returns a new set on each call, so callers may add to it. A HashSet ignores duplicates
        /// when subclasses add the same item twice.
        /// </summary>
        public virtual HashSet<ISceneOutlinerItem> GetSecondarySelections()
        {
            HashSet<ISceneOutlinerItem> secondarySelections = new();

            if (this is IRetargetable iRetargetable && iRetargetable.IsRetargeted)
            {
                secondarySelections.Add(iRetargetable.RetargetedTo);
            }

            return secondarySelections;
        }

        /// <summary>
        /// Replaces the contents but keeps the same list instance, because ContextMenuItems is
        /// get-only.
        /// </summary>
        public void SetContextMenuItems(List<IContextMenuItem> items)
        {
            ContextMenuItems.Clear();
            ContextMenuItems.AddRange(items);
            RaiseOnContextMenuUpdated();
        }

        /// <summary>
        /// Does nothing in the base class. UIClip overrides it to release its clip motions.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    public class UIActor : BaseSceneOutlinerItem, IHasVisibilityState, IHasCameraFollow, IRetargetable, IHasTransformHandles, IHasMetadata
    {
        /// <summary>
        /// Holds every paired input, including device types that have no dedicated slot below.
        /// </summary>
        public List<UILiveInput> PairedDevices { get; private set; } = new();
        public UITransform Transform { get; private set; } = new();
        
        public EntityVisibilityState VisibilityState { get; private set; }
        public bool IsVisible => VisibilityState.IsVisible();
        
        public bool IsRetargeted => RetargetedTo != null;
        public IRetargetable RetargetedTo { get; private set; }

        public UILiveInput PairedSuit { get; private set; }
        public UILiveInput PairedGloveLeft { get; private set; }
        public UILiveInput PairedGloveRight { get; private set; }
        public UILiveInput PairedFace { get; private set; }

        public UICoilDevice AttachedCoil { get; private set; }

        /// <summary>
        /// A slot with nothing paired reads as not live.
        /// </summary>
        public bool IsPairedBodyLive => PairedSuit?.IsLive ?? false;
        public bool IsPairedHandLeftLive => PairedGloveLeft?.IsLive ?? false;
        public bool IsPairedHandRightLive => PairedGloveRight?.IsLive ?? false;
        public bool IsPairedFaceLive => PairedFace?.IsLive ?? false;
        public bool IsAttachedCoilLive => AttachedCoil?.IsLive ?? false;

        /// <summary>
        /// With a null list, the lifted comparison would yield false.
        /// </summary>
        public bool HasPairedDevices => PairedDevices?.Count > 0;

        public bool IsCoilProAttached => AttachedCoil != null;

        public bool IsBodyDevicePaired => PairedSuit != null;
        public bool IsHandLeftDevicePaired => PairedGloveLeft != null;
        public bool IsHandRightDevicePaired => PairedGloveRight != null;
        public bool IsFaceDevicePaired => PairedFace != null;

        public bool IsFollowedByCamera { get; private set; }

        public Action<DragAndDropOperationEventArgs, UIActor> DragAndDropReceivedCallback { get; }
        public SceneItemMetadata AssetMetadata { get; private set; }

        public UIActor(Entity actorEntity, Action<DragAndDropOperationEventArgs, UIActor> dragAndDropReceivedCallback)
            : base(actorEntity)
        {
            DragAndDropReceivedCallback = dragAndDropReceivedCallback;
        }

        /// <summary>
        /// Moves the update subscription from the old target to the new one, so changes on the
        /// target re-raise on this actor. Passing the same target unsubscribes and then
        /// resubscribes, which avoids a double subscription.
        /// </summary>
        public void SetRetargetedTo(IRetargetable retargetable)
        {
            if (RetargetedTo != null)
            {
                RetargetedTo.onValueUpdated -= RetargetedTo_onValueUpdated;
            }

            RetargetedTo = retargetable;

            if (RetargetedTo != null)
            {
                RetargetedTo.onValueUpdated += RetargetedTo_onValueUpdated;
            }

            RaiseOnValueUpdated();
        }

        private void RetargetedTo_onValueUpdated(object sender, EventArgs e)
        {
            RaiseOnValueUpdated();
        }
        
        public void SetVisibilityState(EntityVisibilityState visibilityState)
        {
            VisibilityState = visibilityState;
            RaiseOnValueUpdated();
        }

        /// <summary>
        /// True when the actor is visible, or when its retarget target exposes a visibility state
        /// that is visible.
        /// </summary>
        public bool IsSelfOrCharacterVisible()
        {
            if (IsVisible) return true;
            if (RetargetedTo is IHasVisibilityState iHasVisibilityState && iHasVisibilityState.IsVisible) return true;
            return false;
        }

        public void SetIsFollowedByCamera(bool isFollowedByCamera)
        {
            IsFollowedByCamera = isFollowedByCamera;
            RaiseOnValueUpdated();
        }

        /// <summary>
        /// Fills the slot matching the device type. Other types only go into PairedDevices. The
        /// list accepts duplicates, so pairing the same input twice adds it twice.
        /// </summary>
        public void PairDevice(UILiveInput input)
        {
            switch (input.DeviceType)
            {
                case InputDeviceTypes.suit:
                    PairedSuit = input;
                    break;
                case InputDeviceTypes.gloveLeft:
                    PairedGloveLeft = input;
                    break;
                case InputDeviceTypes.gloveRight:
                    PairedGloveRight = input;
                    break;
                case InputDeviceTypes.face:
                    PairedFace = input;
                    break;
            }

            PairedDevices.Add(input);
            RaiseOnValueUpdated();
        }
        
        /// <summary>
        /// The slot is cleared by device type alone, without comparing it to the input. List.Remove
        /// drops the first matching entry and does nothing when the input is absent.
        /// </summary>
        public void UnpairDevice(UILiveInput input)
        {
            switch (input.DeviceType)
            {
                case InputDeviceTypes.suit:
                    PairedSuit = null;
                    break;
                case InputDeviceTypes.gloveLeft:
                    PairedGloveLeft = null;
                    break;
                case InputDeviceTypes.gloveRight:
                    PairedGloveRight = null;
                    break;
                case InputDeviceTypes.face:
                    PairedFace = null;
                    break;
            }

            PairedDevices.Remove(input);
            RaiseOnValueUpdated();
        }

        public bool HasPairedDiagnosticsDevice()
        {
            return PairedDevices.Exists(x => x.HasDiagnostics);
        }
        
        public void AttachCoil(UICoilDevice coil)
        {
            // Attaching the coil that is already attached returns early, without an update event.
            if (AttachedCoil == coil) return;
            AttachedCoil = coil;
            RaiseOnValueUpdated();
        }

        public void DetachCoil()
        {
            if (AttachedCoil == null) return;
            AttachedCoil = null;
            RaiseOnValueUpdated();
        }

        /// <summary>
        /// The suit is added whenever it is paired, but the gloves and face only while live. The
        /// coil comes from the left glove's attached coil first, then from the right. It is added
        /// only when this actor also has a coil attached, even if that glove is not live.
        /// </summary>
        public override HashSet<ISceneOutlinerItem> GetSecondarySelections()
        {
            HashSet<ISceneOutlinerItem> secondarySelections = base.GetSecondarySelections();

            if (IsBodyDevicePaired)
            {
                secondarySelections.Add(PairedSuit);
            }

            if (IsPairedHandLeftLive)
            {
                secondarySelections.Add(PairedGloveLeft);
            }

            if (IsPairedHandRightLive)
            {
                secondarySelections.Add(PairedGloveRight);
            }

            if (IsPairedFaceLive)
            {
                secondarySelections.Add(PairedFace);
            }

            if (IsCoilProAttached && PairedGloveLeft != null && PairedGloveLeft.HasAttachedCoilPro)
            {
                secondarySelections.Add(PairedGloveLeft.AttachedCoil);
            }
            else if (IsCoilProAttached && PairedGloveRight != null && PairedGloveRight.HasAttachedCoilPro)
            {
                secondarySelections.Add(PairedGloveRight.AttachedCoil);
            }

            return secondarySelections;
        }

        public void UpdateMetadata(SceneItemMetadata metadata)
        {
            AssetMetadata = metadata;
            RaiseOnValueUpdated();
        }
    }
    
    public class UIClip : BaseSceneOutlinerItem, ISupportsFolder, IHasMetadata
    {
        /// <summary>
        /// The argument carries the new selection value.
        /// </summary>
        public event EventHandler<bool> onSelectedForExportChanged;

        private readonly IClipPlayer _clipPlayer;

        public bool IsClipGroup { get; }
        public float Duration { get; }
        public bool IsRecordedUsingCoil { get; }

        public List<UIClipMotion> ClipMotions { get; }
        public int ClipMotionsCount => ClipMotions.Count;

        public DragAndDropSenderInitializationArgs SenderInitializationArgs { get; }

        public ISceneOutlinerFolder CurrentFolder { get; private set; }

        public bool IsSelectedForExport { get; private set; }
        public string CannotExportReason { get; private set; }
        /// <summary>
        /// True when CannotExportReason is null, empty or whitespace.
        /// </summary>
        public bool CanExport => string.IsNullOrWhiteSpace(CannotExportReason);

        public bool IsActiveClip { get; private set; }

        public SceneItemMetadata AssetMetadata { get; private set; }

        /// <summary>
        /// Duration, group type and coil use are read once here and are not refreshed later. Each
        /// clip motion's update re-raises on this clip.
        /// </summary>
        public UIClip(IClipPlayer clipPlayer, DragAndDropSenderInitializationArgs senderInitializationArgs, List<UIClipMotion> clipMotions) : base(clipPlayer)
        {
            _clipPlayer = clipPlayer;
            Duration = clipPlayer.GetDuration();
            IsClipGroup = clipPlayer.clipType == ClipType.Group;
            IsRecordedUsingCoil = CoilProHelper.IsCoilProAttached(clipPlayer, out CoilProComponent _);

            SenderInitializationArgs = senderInitializationArgs;

            ClipMotions = clipMotions;
            foreach (var clipMotion in ClipMotions)
            {
                clipMotion.onValueUpdated += ClipMotion_onValueUpdated;
            }
        }

        /// <summary>
        /// Unsubscribes from each clip motion before disposing it.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            foreach (var clipMotion in ClipMotions)
            {
                clipMotion.onValueUpdated -= ClipMotion_onValueUpdated;
                clipMotion.Dispose();
            }
        }

        private void ClipMotion_onValueUpdated(object sender, EventArgs e)
        {
            RaiseOnValueUpdated();
        }

        public bool ContainsActor(UIActor actor)
        {
            return ClipMotions.Any(x => x.TargetActor == actor);
        }

        /// <summary>
        /// Clears the target on matching motions but keeps the motions in ClipMotions.
        /// </summary>
        public void RemoveActor(UIActor removedActor)
        {
            foreach (var clipMotion in ClipMotions)
            {
                if (clipMotion.TargetActor == removedActor) clipMotion.SetTargetActor(null);
            }
        }

        public void SetFolder(ISceneOutlinerFolder folder)
        {
            CurrentFolder = folder;
            RaiseOnValueUpdated();
        }

        /// <summary>
        /// Raises onValueUpdated first, then onSelectedForExportChanged. Both are raised even when
        /// the value does not change.
        /// </summary>
        public void SetIsSelectedForExport(bool isSelected)
        {
            IsSelectedForExport = isSelected;
            RaiseOnValueUpdated();
            onSelectedForExportChanged?.Invoke(this, isSelected);
        }

        public void ToggleIsSelectedForExport()
        {
            SetIsSelectedForExport(!IsSelectedForExport);
        }

        public void SetIsClipActive(bool isClipActive)
        {
            IsActiveClip = isClipActive;
            RaiseOnValueUpdated();
        }

        /// <summary>
        /// Passing false stores the reason without notifying listeners.
        /// </summary>
        public void SetCannotExportReason(string cannotExportReason, bool raiseOnValueUpdated)
        {
            CannotExportReason = cannotExportReason;
            if (raiseOnValueUpdated) RaiseOnValueUpdated();
        }

        public override string GetInfoText()
        {
            string infoText = base.GetInfoText();

            if (IsActiveClip)
            {
                infoText += "\n<b>Opened in Clip View</b>";
            }

            // Duration is rounded to two decimals before formatting. Example: 3.14159 becomes 3.14
            // and is passed with "second".
            infoText += $"\nDuration: <b>{Math.Round(Duration, 2).SingularPluralCountText( "second")}</b>";

            if (IsRecordedUsingCoil)
            {
                infoText += "\nRecorded with <b>Coil Pro</b>";
            }

            infoText += "\n<b>Actors in clip</b>";

            // Adds one bullet per clip motion, so an actor targeted by two motions appears twice.
            foreach (var clipMotion in ClipMotions)
            {
                infoText += $"\u000B• {clipMotion.GetTargetActorName()}";
            }

            return infoText;
        }

        public void UpdateMetadata(SceneItemMetadata metadata)
        {
            AssetMetadata = metadata;
            RaiseOnValueUpdated();
        }

        public void UpdateCanExport(ExportOptions exportOptions)
        {
            // Stores the player's export warnings as the reason, without raising onValueUpdated.
            // CanExport is true when no warning text is returned.
            SetCannotExportReason(_clipPlayer.GetExportWarnings(exportOptions), false);
        }
    }
}
