/*
 * Maps each animation clip to a UIClipMotion item and links that item to the actor item of the
 * clip's main target entity through the shared ActorHandler. Each created item subscribes to its
 * clip's change request, which is re-raised as onClipMotionChanged carrying both the clip and its
 * item. Items are created and removed in bulk for each clip player. Context menus and renaming are
 * not offered for motions and throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities;
using Entities.Animation;
using StudioRuntimes;
using Entities.Animation.ClipPlayer;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;
using Serilog;
using Studio2.Scripts.Managers;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class ClipMotionHandler : BaseSceneElementHandler<AnimationClip, UIClipMotion>
    {
        private readonly ActorHandler _actorHandler;
        public event EventHandler<ClipMotionChangedArgs> onClipMotionChanged;

        public ClipMotionHandler(ActorHandler actorHandler, IStudioMixPanelTrackingManager mixPanelTrackingManager, ILogger logger) : base(mixPanelTrackingManager, logger)
        {
            _actorHandler = actorHandler;
        }

        public override UIClipMotion CreateSceneItem(AnimationClip sceneElement)
        {
            var uiClipMotion = base.CreateSceneItem(sceneElement);

            SetTargetActors(uiClipMotion);

            // Paired with the unsubscribe in RemoveSceneItem, which looks the clip up before the
            // base removal.
            sceneElement.onChangeRequested += Clip_onChangeRequested;

            return uiClipMotion;
        }


        protected override UIClipMotion SceneItemConstructor(AnimationClip sceneElement)
        {
            var uiClipMotion = new UIClipMotion(sceneElement);
            return uiClipMotion;
        }

        public override void RemoveSceneItem(UIClipMotion item)
        {
            GetSceneElement(item).onChangeRequested -= Clip_onChangeRequested;
            base.RemoveSceneItem(item);
        }

        /// <summary>
        /// Creates UIClipMotions from clips
        /// </summary>
        /// <param name="clipPlayer"></param>
        /// <returns></returns>
        public IEnumerable<UIClipMotion> CreateUIClipMotions(IClipPlayer clipPlayer)
        {
            // Select is lazy: no item exists until the result is enumerated, and enumerating it
            // twice would create items twice, so callers should materialize it once.
            return clipPlayer.GetClips().Select(x => CreateSceneItem(x));
        }

        public void RemoveUIClipMotions(IClipPlayer clipPlayer)
        {
            foreach (var animationClip in clipPlayer.GetClips())
            {
                // Walks the player's current clips, so removal relies on every one of them having
                // an item created earlier.
                RemoveSceneItem(GetSceneItem(animationClip));
            }
        }

        public void SetTargetActors(UIClipMotion uiClipMotion)
        {
            UIActor targetActor;
            var clip = GetSceneElement(uiClipMotion);
            // With no main target entity the actor is null, which clears any earlier target;
            // otherwise the actor item is found by the entity's Guid.
            targetActor = clip.TryGetMainTargetEntity(out Entity targetEntity) ? _actorHandler.GetSceneItem(targetEntity.guid) : null;
            uiClipMotion.SetTargetActor(targetActor);
        }

        private void Clip_onChangeRequested(object sender, Entities.Helper.TimeRangeLong e)
        {
            var clip = sender as AnimationClip;
            // The args carry both the clip and its item, so listeners need no further lookup.
            var args = new ClipMotionChangedArgs(clip, GetSceneItem(clip.guid));
            onClipMotionChanged?.Invoke(this, args);
        }

        protected override ContextMenuBuilderBase GetContextMenuBuilder(UIClipMotion item)
        {
            throw new NotSupportedException();
        }

        public override void RenameSceneElement(RenameEntryArgs args)
        {
            throw new NotSupportedException();
        }
    }

    public class ClipMotionChangedArgs : EventArgs
    {
        public AnimationClip AnimationClip { get; }
        public UIClipMotion ClipMotion { get; }

        public ClipMotionChangedArgs(AnimationClip animationClip, UIClipMotion clipMotion)
        {
            AnimationClip = animationClip;
            ClipMotion = clipMotion;
        }
    }
}
