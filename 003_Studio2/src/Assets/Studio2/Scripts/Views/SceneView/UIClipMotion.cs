/*
 * Wraps an animation clip as an outliner item, caching its play range and layer time bounds when
 * constructed, and can link it to an actor. While linked, the clip listens to the actor's
 * value-updated event and raises its own, so the display name, which includes the actor's name,
 * can refresh whenever the actor changes. SetTargetActor and Dispose manage that subscription.
 */
using System;
using Entities;
using Entities.Animation;
using Entities.Helper;
using EntityTypes;
using StudioRuntimes.Utilities;
using Studio2.Scripts.Utilities;

namespace Assets.Studio2.Scripts.Views.SceneView
{
	public class UIClipMotion : BaseSceneOutlinerItem
	{
        public UIActor TargetActor { get; private set; }
		public bool HasTargetActor => TargetActor != null;
		/// <summary>
		/// These three values are set only in the constructor from the clip; nothing in this class
		/// recomputes them afterwards.
		/// </summary>
		public TimeRangeLong PlayRange { get; private set; }
        public TimeLong LayersMinTime { get; private set; }
        public TimeLong LayersMaxTime { get; private set; }

        public UIClipMotion(AnimationClip clip) : base(clip)
		{
			PlayRange = clip.GetPlayRange();
            LayersMinTime = clip.GetLayersMinTime();
            LayersMaxTime = clip.GetLayersMaxTime();
		}

        public override void Dispose()
        {
            if (TargetActor != null)
            {
                TargetActor.onValueUpdated -= TargetActor_onValueUpdated;
            }
        }

        public void SetTargetActor(UIActor actor)
		{
			// Returning early on the same actor prevents a second subscription to its event and a
			// redundant update.
			if (TargetActor == actor)
			{
				return;
			}

            if (TargetActor != null)
            {
                TargetActor.onValueUpdated -= TargetActor_onValueUpdated;
            }
            
            TargetActor = actor;

            if (TargetActor != null)
            {
                TargetActor.onValueUpdated += TargetActor_onValueUpdated;
            }

            RaiseOnValueUpdated();
		}

		private void TargetActor_onValueUpdated(object sender, EventArgs e)
		{
			RaiseOnValueUpdated();
		}

		public string GetTargetActorName()
		{
			return HasTargetActor ? TargetActor.Name : "<i>Actor missing</i>";
		}

		public string GetDisplayName()
		{
			return $"{Name} ({GetTargetActorName()})";
		}
    }
}
