/*
 * Places an actor's name label on screen just above the actor's lower neck bone, using the bound
 * profile's name and color. OnEntryStart reads the profile, picks a text color readable on the
 * profile color, caches the neck bone and main camera, then positions the label once. SetPosition
 * relies on those two cached fields, so it must only run after OnEntryStart.
 */
#nullable enable
using Entities;
using Entities.Components;
using EntityTypes.Animation;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.Calibration
{
    public class CalibratedActorNameEntry : DataViewEntryWithProperty<ActorProfileComponent>
    {
        private Entity? _targetEntityBone;

        private Camera? _camera;

        protected override void OnEntryStart()
        {
            base.OnEntryStart();

            var entity = this.value.entity;
            this.ActorName = entity.name;
            ActorProfileColor = this.value.color.ConvertToUnity();
            ActorNameTextColor = UiUtilities.GetPrimaryTextColorOnBgColor(ActorProfileColor);

            // Actors without a humanoid component throw here, so the entry cannot start for them.
            if (!entity.TryGetComponent<HumanoidComponent>(out var humanoidComponent))
            {
                throw new MissingComponentException(nameof(humanoidComponent));
            }

            _targetEntityBone = humanoidComponent.GetBoneEntity(HumanBodyBone.NeckLow);
            _camera = Camera.main;
            SetPosition();
        }

        public void SetPosition()
        {
            // Lifts the bone position 0.22 on Y, e.g. (1, 1.5, 2) becomes (1, 1.72, 2), then
            // projects it to screen pixels for the label's position.
            var targetUnityPosition = _targetEntityBone!.transform.position.ConvertToUnity() + new Vector3(0f, 0.22f, 0f);
            this.transform.position = _camera!.WorldToScreenPoint(targetUnityPosition);
        }

        protected override string ViewName => this.value.entity.name;

        public Color ActorProfileColor { get; private set; }
        public Color ActorNameTextColor { get; private set; }
        public string ActorName { get; private set; }
    }
}
