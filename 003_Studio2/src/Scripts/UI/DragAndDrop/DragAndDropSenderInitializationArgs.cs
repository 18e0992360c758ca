/*
 * Bundles the sender type and optional payloads for DragAndDropSender.Initialize(args), which
 * passes each field to the matching parameter of the full overload. Every constructor argument has
 * a default of NONE or null, so callers name only what they set. A sender left with NONE gets an
 * empty type array and matches no receiver.
 */
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;

namespace Assets.Studio2.Scripts.UI.DragAndDrop
{
    public class DragAndDropSenderInitializationArgs
    {
        /// <summary>
        /// Flags may combine several types, and each one a receiver shares becomes its own
        /// operation.
        /// </summary>
        public DragAndDropObjectType senderTypes;

        public Entity entity;
        public BodyCaptureLiveAction suitLiveAction;
        public SmartgloveLiveAction gloveLiveAction;
        public FaceCaptureLiveAction faceLiveAction;
        public IClipPlayer clipPlayer;
        public Entity character;

        public DragAndDropSenderInitializationArgs(
            DragAndDropObjectType senderTypes = DragAndDropObjectType.NONE, 
            Entity entity = null, 
            BodyCaptureLiveAction suitLiveAction = null, 
            SmartgloveLiveAction gloveLiveAction = null, 
            FaceCaptureLiveAction faceLiveAction = null,
            IClipPlayer clipPlayer = null,
            Entity character = null)
        {
            this.senderTypes = senderTypes;
            this.entity = entity;
            this.suitLiveAction = suitLiveAction;
            this.gloveLiveAction = gloveLiveAction;
            this.faceLiveAction = faceLiveAction;
            this.clipPlayer = clipPlayer;
            this.character = character;
        }
    }
}
