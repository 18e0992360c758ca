namespace EntityTypes.CommandApiTypes {
    /// <summary>A tracker pose sent through the command API for a device.</summary>
    public class CommandAPITrackerInput {
        public string deviceId;
        public System.Numerics.Vector3 position;
        public System.Numerics.Quaternion rotation;
    }
}
