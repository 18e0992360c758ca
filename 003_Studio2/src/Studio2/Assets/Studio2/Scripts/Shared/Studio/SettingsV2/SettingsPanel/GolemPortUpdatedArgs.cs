using System;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings
{
    /// <summary>
    /// A change requested on the list of Sony Golem (mocopi) listen ports: a port added, edited or removed.
    /// </summary>
    public class GolemPortUpdatedArgs : EventArgs
    {
        public UpdateType Type { get; }
        public int OldPortValue { get; }
        public int NewPortValue { get; }

        public GolemPortUpdatedArgs(UpdateType type, int oldPortValue = 0, int newPortValue = 0)
        {
            Type = type;
            OldPortValue = oldPortValue;
            NewPortValue = newPortValue;
        }
    }
}
