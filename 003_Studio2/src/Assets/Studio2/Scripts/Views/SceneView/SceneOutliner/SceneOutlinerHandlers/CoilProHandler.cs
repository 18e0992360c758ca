/*
 * Keeps outliner items for coil devices in step with their entity components and with the live
 * state of each coil's CoilProLiveAction. On creation it applies stored residual-volume settings
 * from player prefs to the component, copies visibility, capture space, height and inversion into
 * the item, and subscribes to the live action's state change. Registered component property
 * changes return through OnComponentPropertyValueChanged, which refreshes the item and writes
 * residual-volume values back to player prefs. If those values changed, every coil item is
 * notified. Live state is pushed to the item, the 3D visualizer and onLiveStateChanged only when
 * it differs, and live-action events are ignored in clip isolation mode.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Assets.Studio2.Scripts.Views.Entities3DView;
using StudioRuntimes;
using StudioRuntimes.TransformHandles;
using System;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutliner.SceneOutlinerContextMenuBuilders;
using Serilog;
using Studio2.Scripts.Managers;
using Entities.Helper;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class CoilProHandler : BaseEntityHandler<UICoilDevice>
    {
        public event EventHandler<UICoilDevice> onLiveStateChanged;

        public CoilProHandler(IStudioMixPanelTrackingManager mixPanelTrackingManager, ILogger logger) : base(mixPanelTrackingManager, logger)
        {
        }

        public override UICoilDevice CreateSceneItem(Entity sceneElement)
        {
            var coilDevice = base.CreateSceneItem(sceneElement);
            var animatable = sceneElement.GetComponent<AnimatableComponent>();
            var coilProComponent = sceneElement.GetComponent<CoilProComponent>();
            var coilPro = GetCoilProLiveAction(sceneElement);

            // Prefs are applied before the item reads the component, so the item shows the applied
            // values.
            StudioRuntimeUnity.playerPrefs.CoilProResidualVolumeState.ApplyValuesToCoilPro(coilProComponent);

            UpdateUICoilValuesFromComponent(coilDevice, coilProComponent, animatable);

            coilPro.onDataReceiverLiveStateChanged += CoilProLiveAction_onDataReceiverLiveStateChanged;
            // The live state is synced once right after subscribing, so the item starts with the
            // current state instead of waiting for the first change.
            SetCoilLiveState(coilPro);

            return coilDevice;
        }

        protected override UICoilDevice SceneItemConstructor(Entity sceneElement) => new UICoilDevice(sceneElement);

        protected override List<int> RegisterComponentPropertyValueChanges(Entities.Persistence.IWorld.IWorldOfEntities world, Entity sceneElement)
        {
            var animatable = sceneElement.GetComponent<AnimatableComponent>();
            var coilPro = sceneElement.GetComponent<CoilProComponent>();
            var transform = sceneElement.GetComponent<TransformComponent>();

            // The returned list holds the base registration ids followed by the eight
            // coil-specific ones.
            var ids = base.RegisterComponentPropertyValueChanges(world, sceneElement);
            ids.AddRange(
                new List<int>
                    {
                        world.RegisterComponentPropertyValueChange(animatable, nameof(animatable.entityVisibilityState)),
                        world.RegisterComponentPropertyValueChange(coilPro, nameof(coilPro.IsCaptureSpaceVisible)),
                        world.RegisterComponentPropertyValueChange(coilPro, nameof(coilPro.UseCustomHeight)),
                        world.RegisterComponentPropertyValueChange(coilPro, nameof(coilPro.IsResidualVolumeVisible)),
                        world.RegisterComponentPropertyValueChange(coilPro, nameof(coilPro.ResidualVolumeDrawType)),
                        world.RegisterComponentPropertyValueChange(coilPro, nameof(coilPro.ResidualVolumeThreshold)),
                        world.RegisterComponentPropertyValueChange(transform, nameof(transform.localPosition)),
                        world.RegisterComponentPropertyValueChange(transform, nameof(transform.localRotationEuler)),
                    });
            return ids;
        }

        #region UpdateUIElementValues

        private void UpdateUICoilValuesFromComponent(UICoilDevice uiCoil, CoilProComponent coilProComponent, AnimatableComponent animatableComponent = null)
        {
            // The animatable component is optional; the property-change path passes none, so
            // visibility is left unchanged there.
            if (animatableComponent != null)
            {
                uiCoil.SetIsCoilVisible(animatableComponent.IsVisible);
            }

            uiCoil.SetIsCoilCaptureSpaceVisible(coilProComponent.IsCaptureSpaceVisible);
            uiCoil.SetCustomHeight(coilProComponent.CustomHeight);
            uiCoil.SetUsesCustomHeight(coilProComponent.UseCustomHeight);
            uiCoil.SetIsInverted(coilProComponent.IsUpsideDown());
        }

        public override void RemoveSceneItem(UICoilDevice item)
        {
            var animatable = GetSceneElement(item.Guid).GetComponent<AnimatableComponent>();
            // The live action is found again from the animatable component so that the handler
            // added at creation can be removed.
            var coilPro = ActiveScene.world.FindLiveActionFor<CoilProLiveAction>(animatable);
            coilPro.onDataReceiverLiveStateChanged -= CoilProLiveAction_onDataReceiverLiveStateChanged;

            base.RemoveSceneItem(item);
        }

        #endregion UpdateUIElementValues

        #region Getters

        /// <summary>
        /// Returns false when there are no coil items.
        /// </summary>
        public bool HasLiveCoilDevices() => GetAllSceneItems().Any(x => x.IsLive);

        public CoilProComponent GetCoilProComponent(Guid guid)
        {
            return GetSceneElement(guid).GetComponent<CoilProComponent>();
        }

        public CoilProComponent GetCoilProComponent(UICoilDevice coil)
        {
            return GetCoilProComponent(coil.Guid);
        }

        public UICoilDevice GetSceneItem(CoilProComponent coil)
        {
            return GetSceneItem(coil.entity);
        }

        #endregion Getters

        protected override ContextMenuBuilderBase GetContextMenuBuilder(UICoilDevice item) => new CoilProContextMenuBuilder(item, ActiveScene);

        #region Commands

        public IFloatChangeHandle GetCoilHeightHandle(UICoilDevice coilDevice, IStudioScene activeScene)
        {
            var component = GetCoilProComponent(coilDevice);
            return activeScene.RequestHandleForCoilProHeightChange(component);
        }

        public IFloatChangeHandle CoilProResidualVolumeThresholdHandle(UICoilDevice coilDevice, IStudioScene activeScene)
        {
            var component = GetCoilProComponent(coilDevice);
            return activeScene.RequestHandleForCoilProResidualVolumeThresholdChange(component);
        }

        public CoilProLiveAction GetCoilProLiveAction(Entity coilEntity)
        {
            var animatable = coilEntity.GetComponent<AnimatableComponent>();
            // The entity's world must be an Entities.Persistence.World; otherwise the as cast
            // yields null and the call throws NullReferenceException.
            var coilPro = (coilEntity.world as Entities.Persistence.World).FindLiveActionFor<CoilProLiveAction>(animatable);
            return coilPro;
        }

        private void CoilProLiveAction_onDataReceiverLiveStateChanged(object sender, bool isLive)
        {
            //NOTE: This makes it so that it won't hover and display coils around. It will be Animated before exporting
            if (StudioUIManager.uiContextManager.IsInClipIsolationMode.Value)
                return;

            // A sender that is not a CoilProLiveAction causes an InvalidCastException.
            var coilPro = sender as CoilProLiveAction;
            if (coilPro == null)
                throw new InvalidCastException($"Expected ender of type {typeof(BaseLiveAction)}");

            SetCoilLiveState(coilPro);
        }

        private void SetCoilLiveState(CoilProLiveAction liveAction)
        {
            SetCoilLiveState(liveAction.GetSyncedLiveEntity(), liveAction.IsDataReceiverLive());
        }

        private void SetCoilLiveState(Entity entity, bool isLive)
        {
            var uiCoil = GetSceneItem(entity.guid);
            // The early return avoids repeated visualizer calls and events; for example, an item
            // that is already live receiving true changes nothing.
            if (uiCoil.IsLive == isLive) return;

            uiCoil.SetIsLive(isLive);
            EntityVisualizer.Instance.SetCoilConnectionStatus(entity, isLive);
            onLiveStateChanged?.Invoke(this, uiCoil);
        }

        protected override void OnComponentPropertyValueChanged(UICoilDevice item, EntityComponent component)
        {
            base.OnComponentPropertyValueChanged(item, component);
            switch (component)
            {
                // An animatable change updates only visibility. Coil or transform changes sync
                // residual-volume prefs and refresh the other coil values, leaving visibility as
                // is.
                case AnimatableComponent animComp:
                    //set transform Active Visual State
                    item.SetIsCoilVisible(animComp.IsVisible);
                    break;
                case CoilProComponent _:
                case TransformComponent _:
                    var coilPro = GetCoilProComponent(item);
                    UpdateStudioCoilProResidualVolumeValues(coilPro);
                    UpdateUICoilValuesFromComponent(item, coilPro);
                    break;
            }
        }

        #endregion Commands

        public void UpdateStudioCoilProResidualVolumeValues(CoilProComponent coil)
        {
            // False means the stored state was unchanged, so no item is refreshed.
            var didUpdateState = StudioRuntimeUnity.playerPrefs.CoilProResidualVolumeState.UpdateFromCoilPro(coil);
            if (!didUpdateState)
                return;

            // Every item is refreshed because the residual-volume state in prefs is shared by all
            // coils.
            foreach (var sceneItem in GetAllSceneItems())
            {
                sceneItem.RaiseOnValueUpdated();
            }
        }

        /// <summary>
        /// Update if the coils are connected, when a clip is changed.
        /// </summary>
        /// <param name="clip"></param>
        public void UpdateCoilsConnectedState(IClipPlayer clip = null)
        {
            // With a clip, every coil gets the same state, live exactly when that clip has a
            // connected CoilPro. Without a clip, each coil takes the state of its own live action.
            if (clip != null)
            {
                //Makes sure new coils is connected if clip have a liveaction
                var clipHasCoilProLive = CoilProHelper.IsCoilProConnected(clip, out var coilComponent);
                foreach (var entity in GetAllSceneElements())
                {
                    SetCoilLiveState(entity, clipHasCoilProLive);
                }
            }
            else
            {
                //Makes sure coil's live action is triggered
                foreach (var entity in GetAllSceneElements())
                {
                    SetCoilLiveState(GetCoilProLiveAction(entity));
                }
            }
        }

        public override void RenameSceneElement(RenameEntryArgs renameEntryArgs)
        {
            // Do nothing. You can't rename entities
        }
    }
}
