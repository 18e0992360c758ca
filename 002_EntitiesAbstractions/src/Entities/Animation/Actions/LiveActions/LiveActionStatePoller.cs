namespace Entities.Animation.Actions.LiveActions {
    /// <summary>The offline scene's handle on the live state of its live actions. The offline scene has no devices and
    /// never creates one, and nothing reads it: the live state of an action reaches its viewers by
    /// <see cref="BaseLiveAction.onDataReceiverLiveStateChanged"/>, so the type has no members of its own.</summary>
    public class LiveActionStatePoller {
    }
}
