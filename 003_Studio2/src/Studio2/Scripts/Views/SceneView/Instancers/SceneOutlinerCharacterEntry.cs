/*
 * Presents a character in the scene outliner, exposing its name, retargeting link and visibility
 * state for display, and forwards visibility cycling to the scene presenter. Unlike actor entries,
 * character entries are drag sources rather than drop targets. Their label and icon colors depend
 * on whether the character is retargeted.
 */
using StudioRuntimes.Utilities;
using UnityEngine;
using Entities.Extensions;

namespace Assets.Studio2.Scripts.Views.SceneView.Entries
{
    public class SceneOutlinerCharacterEntry : SceneOutlinerEntry
    {
        private UICharacter _valueCast => value as UICharacter;

        /// <summary>
        /// Draggable but never a drop target, not double-clickable, and never holds children.
        /// </summary>
        public override void SetEntryParameters()
        {
            canBeRenamed = true;
            canBeSelected = true;

            IsDragAndDropSender = true;
            IsDragAndDropReceiver = false;
            HasContextMenu = true;

            CanHaveChildren = false;

            entryCanBeDoubleClicked = false;
        }

        public override void SetupDragAndDropSender()
        {
            base.SetupDragAndDropSender();

            // After the base setup, the sender is initialized with arguments supplied by the
            // character itself.
            dragAndDropSender.Initialize(_valueCast.SenderInitializationArgs);
        }

        public string Name => value.Name;
        public Sprite Icon => value.Icon;

        public bool IsRetargeted => _valueCast.IsRetargeted;
        
        public bool ShowVisibilityIcon => !_valueCast.VisibilityState.IsVisible();

        public string RetargetedActorName => _valueCast.RetargetedTo?.Name;
        public string VisibilityStateName => _valueCast.VisibilityState.GetDescription();

        /// <summary>
        /// Both colors are computed from the retarget flag, with the second argument fixed to
        /// false.
        /// </summary>
        public override Color LabelColor => GetLabelColor(IsRetargeted, false);
        public override Color IconColor => GetIconColor(IsRetargeted, false);

        public Sprite ActorSprite => StudioIconManager.Config.SceneEntryTypes[SceneElementType.ACTOR];

        public Sprite VisibilitySprite => StudioIconManager.Config.visibilityIcons[_valueCast.VisibilityState];
        public void CycleVisibilityState()
        {
            ScenePresenter.instance.CycleVisibilityState(_valueCast);
        }
    }
}
