/*
 * Defines event payloads for outliner actions: renaming or selecting an entry, pairing a live
 * input with an actor, and retargeting between an actor and a character. Each class only carries
 * its constructor arguments in public, writable fields, so handlers can read or change them.
 */
using System;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class RenameEntryArgs : EventArgs
    {
        /// <summary>
        /// Entry is the outliner item being renamed and NewName the proposed text; neither is
        /// validated here.
        /// </summary>
        public ISceneOutlinerItem Entry;
        public string NewName;

        public RenameEntryArgs(ISceneOutlinerItem entry, string newName)
        {
            Entry = entry;
            NewName = newName;
        }
    }

    public class SelectEntryArgs : EventArgs
    {
        public ISceneOutlinerItem Entry;
        public bool Selected;

        public SelectEntryArgs(ISceneOutlinerItem entry, bool selected)
        {
            Entry = entry;
            Selected = selected;
        }
    }

    public class LiveInputPairArgs : EventArgs
    {
        public UILiveInput LiveInput;
        public UIActor Actor;
        public bool WasPaired;

        public LiveInputPairArgs(UILiveInput liveInput, UIActor actor, bool wasPaired)
        {
            LiveInput = liveInput;
            Actor = actor;
            WasPaired = wasPaired;
        }
    }

    public class RetargetingArgs : EventArgs
    {
        public UIActor Actor;
        public UICharacter Character;
        public bool IsRetargetingRequest;

        public RetargetingArgs(UIActor actor, UICharacter character, bool isRetargetingRequest)
        {
            Actor = actor;
            Character = character;
            IsRetargetingRequest = isRetargetingRequest;
        }
    }
}
