/*
 * Presents a character entity in the scene outliner, holding its visibility, retarget link,
 * camera-follow flag, metadata and transform handles. Each setter stores the value and then raises
 * the item's value-updated notification without checking whether the value changed, so every call
 * triggers a refresh.
 */
using Studio2.Scripts.Utilities;
using StudioRuntimes.Utilities;
using Entities;
using Entities.Extensions;
using Entities.Helper;
using Entities.Helper.Enums;
using Studio2.Scripts;
using Assets.Studio2.Scripts.UI.DragAndDrop;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class UICharacter : BaseSceneOutlinerItem, IHasVisibilityState, ISceneOutlinerItem, IHasCameraFollow, IRetargetable, IHasTransformHandles, IHasMetadata
    {
        public EntityVisibilityState VisibilityState { get; private set; }
        public bool IsVisible => VisibilityState.IsVisible();
        public IRetargetable RetargetedTo { get; private set; }
        /// <summary>
        /// Derived from RetargetedTo, so passing null to SetRetargetedTo clears the retarget state.
        /// </summary>
        public bool IsRetargeted => RetargetedTo != null;
        public bool IsFollowedByCamera { get; private set; }
        public DragAndDropSenderInitializationArgs SenderInitializationArgs { get; }
        public SceneItemMetadata AssetMetadata { get; private set; }
        /// <summary>
        /// Created eagerly so Transform is never null, even before any handles are assigned.
        /// </summary>
        public UITransform Transform { get; private set; } = new();

        public UICharacter(
            Entity characterEntity,
            DragAndDropSenderInitializationArgs senderInitializationArgs
        ) : base(characterEntity)
        {
            SenderInitializationArgs = senderInitializationArgs;
        }

        public void SetRetargetedTo(IRetargetable retargetable)
        {
            RetargetedTo = retargetable;
            RaiseOnValueUpdated();
        }

        public void SetVisibilityState(EntityVisibilityState visibilityState)
        {
            VisibilityState = visibilityState;
            RaiseOnValueUpdated();
        }

        public void SetIsFollowedByCamera(bool isFollowedByCamera)
        {
            IsFollowedByCamera = isFollowedByCamera;
            RaiseOnValueUpdated();
        }

        /// <summary>
        /// Replaces the whole metadata value; the struct is immutable, so any edit needs a new
        /// instance.
        /// </summary>
        public void UpdateMetadata(SceneItemMetadata metadata)
        {
            AssetMetadata = metadata;
            RaiseOnValueUpdated();
        }
    }
}
