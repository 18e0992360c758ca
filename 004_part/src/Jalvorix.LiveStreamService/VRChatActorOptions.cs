using Entities.Components;

namespace Jalvorix.LiveStreamService
{
    /// <summary>The actor or character whose bones a VRChat stream sends as trackers.</summary>
    public class VRChatActorOptions
    {
        public HumanoidComponent Humanoid { get; }

        public VRChatActorOptions(HumanoidComponent humanoid) => Humanoid = humanoid;
    }
}
