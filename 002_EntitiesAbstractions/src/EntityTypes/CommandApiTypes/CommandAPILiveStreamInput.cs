namespace EntityTypes.CommandApiTypes {
    /// <summary>A live stream switched on or off through the command API.</summary>
    public class CommandAPILiveStreamInput {
        public bool Enabled;
    }
}
