/*
 * Shows a floating tooltip with an actor's name and profile color, placed above the actor's neck
 * bone on screen. Hover and selection callbacks decide which root entity is targeted, or close the
 * panel. OpenFloatingPanelWithUpdate sets the tracking flag, subscribes to the target's rename
 * event and computes color and position. Update then moves the tooltip every frame while the flag
 * is set. ResetValues clears the target and hides the tooltip object. Rename and calibration-state
 * changes only raise the value-changed notification, so bound views re-read ActorName, ShowPanel
 * and the colors.
 */
using System;
using Assets.Studio2.Scripts.Views.SceneView.UI;
using Entities;
using Entities.Components;
using Entities.Helper;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
    public class ActorNameTooltipFloatingPanel : FloatingPanelSerializedProperty
    {
        /// <summary>
        /// World-space upward offset added to the neck bone so the tooltip sits above the head
        /// rather than on the neck.
        /// </summary>
        public const float ACTOR_NAME_TOOLTIP_POSITION_Y_OFFSET = 0.22f;

        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.ACTOR_NAME_TOOLTIP_PANEL;

        /// <summary>
        /// Hides the tooltip while calibration runs; IsCalibrationInProgress_onValueChanged
        /// re-raises the change so this value is read again.
        /// </summary>
        public bool ShowPanel => !StudioUIManager.uiContextManager.isCalibrationInProgress.Value;
        public string ActorName
        {
            get
            {
                if (_targetEntity == null)
                {
                    return "N/A"; // Not supposed to reach here, but added for safety purpose.
                }

                return _targetEntity.name;
            }
        }

        public Color TooltipColor { get; private set; }
        /// <summary>
        /// Text color is derived from the background each time it is read, so only TooltipColor has
        /// to be set.
        /// </summary>
        public Color TooltipTextColor => UiUtilities.GetPrimaryTextColorOnBgColor(TooltipColor);

        [SerializeField] private Camera mainCamera;
        [SerializeField] private GameObject nameTooltip;

        private Entity _targetEntity;
        private ActorProfileComponent _actorProfileComponent;
        private Entity _boneEntity;
        private bool _isActorSelected;

        protected override void Awake()
        {
            base.Awake();
            // Subscribed in Awake and removed in OnDestroy, so calibration changes reach the panel
            // even while it is closed.
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged += IsCalibrationInProgress_onValueChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged -= IsCalibrationInProgress_onValueChanged;
        }

        /// <summary>
        /// Repositions every frame only while a target is tracked, because the actor and the camera
        /// can both move.
        /// </summary>
        private void Update()
        {
            if (_isActorSelected)
            {
                SetActorNameTooltipPosition();
            }
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();

            ResetValues();

            if (_targetEntity != null)
            {
                _targetEntity.onEntityRenamed -= Entity_onEntityRenamed;
            }
        }

        public void TryOpenOnEntityHovered(Entity hoveredEntity)
        {
            // Any selection in the scene suppresses hover tooltips; the selection path handles the
            // tooltip then.
            if (ScenePresenter.instance.TryGetSelectedEntity(out _))
            {
                return; // Do not show tooltip if someone is selected
            }

            if (hoveredEntity != null)
            {
                // Passes the hovered entity's root so hovering any part of an actor targets the
                // actor itself.
                OpenFloatingPanelWithUpdate(hoveredEntity.root);
            }
            else
            {
                CloseFloatingPanelAndResetValues();
            }
        }

        public void OnNewEntitySelected(Entity selectedEntity)
        {
            // A folder selection opens the tooltip for the selected entity; InitializeValues still
            // switches to its root, which must be humanoid.
            if (selectedEntity != null && EntityTypeHelper.GetEntityType(selectedEntity) == EntityTypes.Enums.EntityType.Folder)
            {
                OpenFloatingPanelWithUpdate(selectedEntity);
                return;
            }

            // Any other selection, including null, closes a visible tooltip.
            if (IsVisible)
            {
                CloseFloatingPanelAndResetValues();
            }
        }

        /// <summary>
        /// Same behavior as TryOpenOnEntityHovered: ignored while anything is selected, opened on
        /// the hovered root, closed on null.
        /// </summary>
        public void TryOpenOnCharacterHovered(Entity hoveredCharacter)
        {
            if (ScenePresenter.instance.TryGetSelectedEntity(out _))
            {
                return; // Actor Tooltip will not appear if there is a selection within the scene.
            }

            if (hoveredCharacter != null)
            {
                OpenFloatingPanelWithUpdate(hoveredCharacter.root);
            }
            else
            {
                CloseFloatingPanelAndResetValues();
            }
        }

        /// <summary>
        /// Unlike the hover paths, this does not check for an existing selection.
        /// </summary>
        public void TryOpenOnCharacterSelected(Entity selectedCharacter)
        {
            if (selectedCharacter != null)
            {
                OpenFloatingPanelWithUpdate(selectedCharacter);
            }
            else
            {
                CloseFloatingPanelAndResetValues();
            }
        }

        private void Entity_onEntityRenamed(object sender, string e)
        {
            RaiseOnValueChanged();
        }

        private void IsCalibrationInProgress_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        private void SetActorNameTooltipPosition()
        {
            // Adds the offset in Unity space after converting the bone position, then projects to
            // screen pixels.
            Vector3 sceneHeadPos = _boneEntity.transform.position.ConvertToUnity() + new Vector3(0, ACTOR_NAME_TOOLTIP_POSITION_Y_OFFSET, 0);
            Vector3 screenPos = mainCamera.WorldToScreenPoint(sceneHeadPos);

            //If camera is looking at the target, then calculate the position of the tooltip
            if (screenPos.z > 0)
            {
                // activeInHierarchy is checked first so SetActive is only called when the state
                // actually changes.
                if (!nameTooltip.activeInHierarchy)
                {
                    nameTooltip.SetActive(true);
                }

                nameTooltip.transform.position = screenPos;
            }
            else if (nameTooltip.activeInHierarchy)
            {
                nameTooltip.SetActive(false);
            }
        }

        private void SetTooltipColor(Color color)
        {
            TooltipColor = color;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Unsubscribing from the previous target first keeps rename events coming only from the
        /// current one.
        /// </summary>
        private void InitializeValues(Entity currentEntity)
        {
            if (_targetEntity != null)
            {
                _targetEntity.onEntityRenamed -= Entity_onEntityRenamed;
            }

            _targetEntity = currentEntity.root;
            _targetEntity.onEntityRenamed += Entity_onEntityRenamed;

            // The target root must have a HumanoidComponent, because the neck bone is needed for
            // placement; otherwise an exception is thrown after the target and rename handler are
            // already set.
            if (!_targetEntity.TryGetComponent(out HumanoidComponent humanoidComponent))
            {
                throw new Exception("the target is not a Humanoid");
            }

            _boneEntity = humanoidComponent.GetBoneEntity(EntityTypes.Animation.HumanBodyBone.Neck);
            // Uses the actor profile color when the root has an ActorProfileComponent, or else the
            // color tagged ActorProfile14.
            Color color = _targetEntity.TryGetComponent(out _actorProfileComponent)
                ? _actorProfileComponent.color.ConvertToUnity()
                : StudioColorManager.GetColor(StudioColorTags.ActorProfile14);

            SetTooltipColor(color);
            // Positions the tooltip at once so it does not appear at a stale spot until the next
            // Update.
            SetActorNameTooltipPosition();

            RaiseOnValueChanged();
        }

        public void CloseFloatingPanelAndResetValues()
        {
            CloseFloatingPanel();
            ResetValues();
        }

        private void OpenFloatingPanelWithUpdate(Entity entity)
        {
            // The flag is set before initialization, so Update starts following the bone as soon
            // as a target exists.
            _isActorSelected = true;
            InitializeValues(entity);
            OpenFloatingPanel();
            SendToBack();
        }

        /// <summary>
        /// Clearing _boneEntity together with _isActorSelected keeps Update from reading a null
        /// bone.
        /// </summary>
        private void ResetValues()
        {
            _isActorSelected = false;
            _targetEntity = null;
            _actorProfileComponent = null;
            _boneEntity = null;
            nameTooltip.SetActive(false);
        }

        /// <summary>
        /// Uses the Rec. 709 luma weights; for example pure green gives 0.7152 and white gives 1.0.
        /// </summary>
        private float GetLuma(Color color)
        {
            return color.r * 0.2126f + color.g * 0.7152f + color.b * 0.0722f;
        }
    }
}
