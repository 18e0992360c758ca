/*
 * Event-argument types that scene-view events pass to their listeners: recording permission and
 * recording status, the active clip and motion, outliner selection, a clip motion's target actor,
 * clip length totals, actor retargeting and folder moves. Each constructor only stores its
 * arguments. Most types expose get-only properties, so a handler cannot change what other handlers
 * see. UpdateClipLengthLimitEventArgs and ItemFolderChangedEventArgs use public fields instead,
 * and any handler can reassign those.
 */
using System;
using Entities;
using StudioRuntimes;
namespace Assets.Studio2.Scripts.Views.SceneView
{
    /// <summary>
    /// Pairs the new permission state with a text description, so listeners can show the reason
    /// without working it out from the state.
    /// </summary>
    public class RecordingAllowedStateChangedEventArgs : EventArgs
    {
        public RecordingAllowedStates State { get; }
        public string Description { get; }

        public RecordingAllowedStateChangedEventArgs(RecordingAllowedStates state, string description)
        {
            State = state;
            Description = description;
        }
    }

    public class RecordingStateChangedEventArgs : EventArgs
    {
        public bool IsRecording { get; }

        public RecordingStateChangedEventArgs(bool isRecording)
        {
            IsRecording = isRecording;
        }
    }

    /// <summary>
    /// Carries the UI-side clip and clip motion together with the runtime player and animation
    /// clip, so a listener can switch both layers from one event.
    /// </summary>
    public class ActiveClipChangedEventArgs : EventArgs
    {
        public UIClip ActiveUIClip { get; }
        public Entities.Animation.ClipPlayer.IClipPlayer ActiveClipPlayer { get; }
        public Entities.Animation.AnimationClip ActiveMotion { get; }
        public UIClipMotion ActiveUIClipMotion { get; }

        public ActiveClipChangedEventArgs(UIClip activeClip, Entities.Animation.ClipPlayer.IClipPlayer activeClipPlayer, Entities.Animation.AnimationClip activeMotion, UIClipMotion activeUIClipMotion)
        {
            ActiveUIClip = activeClip;
            ActiveClipPlayer = activeClipPlayer;
            ActiveMotion = activeMotion;
            ActiveUIClipMotion = activeUIClipMotion;
        }
    }

    /// <summary>
    /// Holds the same motion pair as ActiveClipChangedEventArgs, for changes where only the motion
    /// changes and the clip stays the same.
    /// </summary>
    public class ActiveMotionChangedEventArgs : EventArgs
    {
        public Entities.Animation.AnimationClip ActiveMotion { get; }
        public UIClipMotion ActiveUIClipMotion { get; }

        public ActiveMotionChangedEventArgs(Entities.Animation.AnimationClip activeMotion, UIClipMotion activeUIClipMotion)
        {
            ActiveMotion = activeMotion;
            ActiveUIClipMotion = activeUIClipMotion;
        }
    }

    /// <summary>
    /// Carries both the new and the previous outliner item, so a handler can update both without
    /// tracking the selection itself. The matching entity for the new item is passed separately
    /// rather than derived here.
    /// </summary>
    public class SelectedSceneItemChangedEventArgs : EventArgs
    {
        public ISceneOutlinerItem NewSelectedItem { get; }
        public ISceneOutlinerItem PrevSelectedItem { get; }
        public Entity NewSelectedEntity { get; }

        public SelectedSceneItemChangedEventArgs(ISceneOutlinerItem newSelectedItem, ISceneOutlinerItem prevSelectedItem, Entity newSelectedEntity)
        {
            NewSelectedItem = newSelectedItem;
            PrevSelectedItem = prevSelectedItem;
            NewSelectedEntity = newSelectedEntity;
        }
    }

    public class ClipMotionTargetActorChangedEventArgs : EventArgs
    {
        public UIClipMotion ClipMotion { get; }
        public UIActor NewTargetActor { get; }

        public ClipMotionTargetActorChangedEventArgs(UIClipMotion clipMotion, UIActor newTargetActor)
        {
            ClipMotion = clipMotion;
            NewTargetActor = newTargetActor;
        }
    }

    /// <summary>
    /// The seconds value and the two strings are stored as given, and none is derived from another.
    /// A caller must pass text that matches the seconds for listeners to show consistent values.
    /// </summary>
    public class UpdateClipLengthLimitEventArgs : EventArgs
    {
        public float TotalClipsSeconds;
        public string TotalClipsDurationText;
        public string TotalClipsDurationDescription;

        public UpdateClipLengthLimitEventArgs(float totalClipsSeconds, string totalClipsDurationText, string totalClipsDurationDescription)
        {
            TotalClipsSeconds = totalClipsSeconds;
            TotalClipsDurationText = totalClipsDurationText;
            TotalClipsDurationDescription = totalClipsDurationDescription;
        }
    }

    /// <summary>
    /// Links an actor with the character it now drives.
    /// </summary>
    public class ActorRetargetingChangedEventArgs : EventArgs
    {
        public UIActor Actor { get; }
        public UICharacter RetargetedCharacter { get; }

        public ActorRetargetingChangedEventArgs(UIActor actor, UICharacter retargetedCharacter)
        {
            Actor = actor;
            RetargetedCharacter = retargetedCharacter;
        }
    }

    /// <summary>
    /// Records an item's move between outliner folders, holding both the destination folder and the
    /// folder it left.
    /// </summary>
    public class ItemFolderChangedEventArgs : EventArgs
    {
        public ISupportsFolder Item;
        public ISceneOutlinerFolder NewFolder;
        public ISceneOutlinerFolder PreviousFolder;

        public ItemFolderChangedEventArgs(ISupportsFolder item, ISceneOutlinerFolder newFolder,
            ISceneOutlinerFolder previousFolder)
        {
            Item = item;
            NewFolder = newFolder;
            PreviousFolder = previousFolder;
        }
    };
}
