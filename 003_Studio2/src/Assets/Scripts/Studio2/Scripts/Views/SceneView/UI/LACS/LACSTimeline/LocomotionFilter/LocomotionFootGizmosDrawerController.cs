/*
 * Keeps a set of per-layer foot gizmo drawers and, each frame, has them draw both feet while
 * locomotion is active and the foot-lock gizmo preference is on. Three event handlers feed one
 * flag: the locomotion filter toggle sets it directly, while active clip and active motion changes
 * recompute it from the clip's locomotion or foot kinematic constraint state, so the last event to
 * fire wins. Other code registers and removes drawers by layer guid.
 */
using Entities.Animation;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Jalvorix.Configuration;
using System;
using System.Collections.Generic;
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LocomotionFilter
{
    public class LocomotionFootGizmosDrawerController : MonoBehaviour
    {
        /// <summary>
        /// Keyed by layer guid so each layer has at most one drawer; AddGizmoDrawerForLayer guards
        /// insertion.
        /// </summary>
        private readonly Dictionary<Guid, LayerLocomotionFootGizmosDrawer> _gizmosEnabledDictionary = new();

        private bool _isLocomotionActive;
        private Color _defaultColorLeftFoot;
        private Color _defaultColorRightFoot;

        /// <summary>
        /// Subscribes to the config and scene presenter singletons, which must already exist when
        /// this component wakes; the foot colors are read once here and not refreshed later.
        /// </summary>
        private void Awake()
        {
            StudioUIManager.config.ClipLocomotionFilter.onValueChanged +=
                IsLocomotionFilterEnabled_onValueChanged;
            ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onActiveMotionChanged += ScenePresenter_onActiveMotionChanged;

            _defaultColorLeftFoot = StudioColorManager.GetColor(StudioColorTags.FootLockL);
            _defaultColorRightFoot = StudioColorManager.GetColor(StudioColorTags.FootLockR);
        }

        /// <summary>
        /// Unsubscribes the same three handlers so the singletons stop calling into a destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            StudioUIManager.config.ClipLocomotionFilter.onValueChanged -=
                IsLocomotionFilterEnabled_onValueChanged;
            ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onActiveMotionChanged -= ScenePresenter_onActiveMotionChanged;
        }

        private void Update()
        {
            if (!_isLocomotionActive)
            {
                return;
            }

            // The preference is read and cast on every frame, so toggling it takes effect on the
            // next Update without any event.
            if (!(bool)StudioRuntimeUnity.playerPrefs.isFootLockGizmosShown)
            {
                return;
            }

            // Each registered drawer draws left then right, using the colors cached in Awake.
            foreach (LayerLocomotionFootGizmosDrawer gizmosDrawer in _gizmosEnabledDictionary.Values)
            {
                gizmosDrawer.DrawLocomotionFootGizmo(true, _defaultColorLeftFoot);
                gizmosDrawer.DrawLocomotionFootGizmo(false, _defaultColorRightFoot);
            }
        }


        private void ScenePresenter_onActiveClipChanged(object sender, ActiveClipChangedEventArgs args)
        {
            SetLocomotionActiveState(args.ActiveMotion);
        }

        private void ScenePresenter_onActiveMotionChanged(object sender, ActiveMotionChangedEventArgs args)
        {
            SetLocomotionActiveState(args.ActiveMotion);
        }

        private void IsLocomotionFilterEnabled_onValueChanged(object sender, LocomotionFilterArgs e)
        {
            SetLocomotionActiveState(e);
        }

        private void SetLocomotionActiveState(LocomotionFilterArgs filterArgs)
        {
            _isLocomotionActive = filterArgs.State;
        }

        /// <summary>
        /// True when the clip is an ActorClip with locomotion active, or a CharacterClip whose body
        /// layer has an active foot kinematic constraint; any other clip type, including null,
        /// yields false.
        /// </summary>
        private void SetLocomotionActiveState(AnimationClip animationClip)
        {
            _isLocomotionActive = (animationClip is ActorClip actorClip && actorClip.IsLocomotionActive()) ||
                                  (animationClip is CharacterClip characterClip && HasLocomotionActive(characterClip));
        }

        /// <summary>
        /// The null-conditional steps turn a missing body layer or a missing constraint into false
        /// rather than an exception; the body layer's action must also be a TimeAction.
        /// </summary>
        private bool HasLocomotionActive(CharacterClip characterClip)
        {
            return characterClip.GetBodyLayer()?.action is Entities.Animation.Actions.TimeAction bodyAction
                   && bodyAction.GetFirstConstraintByType<FootKinematicConstraint>()?.isConstraintActive == true;
        }

        /// <summary>
        /// A null drawer or a guid already present is ignored, so the first drawer registered for a
        /// layer stays until it is removed.
        /// </summary>
        public void AddGizmoDrawerForLayer(Guid layerGuid, LayerLocomotionFootGizmosDrawer layerDrawer)
        {
            if (layerDrawer != null && !_gizmosEnabledDictionary.ContainsKey(layerGuid))
            {
                _gizmosEnabledDictionary.Add(layerGuid, layerDrawer);
            }
        }

        /// <summary>
        /// Does nothing when the layer's guid was never registered.
        /// </summary>
        public void RemoveGizmoDrawerForLayer(BaseLayer layer)
        {
            if (_gizmosEnabledDictionary.ContainsKey(layer.guid))
                _gizmosEnabledDictionary.Remove(layer.guid);
        }

        public void ClearGizmos()
        {
            _gizmosEnabledDictionary.Clear();
        }
    }
}
