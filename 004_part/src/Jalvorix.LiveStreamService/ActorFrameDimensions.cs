namespace Jalvorix.LiveStreamService
{
    /// <summary>An actor's measures sent with its frame, in metres.</summary>
    public class ActorFrameDimensions
    {
        public float TotalHeight { get; }
        public float LegLength { get; }

        public ActorFrameDimensions(float totalHeight, float legLength)
        {
            TotalHeight = totalHeight;
            LegLength = legLength;
        }
    }
}
