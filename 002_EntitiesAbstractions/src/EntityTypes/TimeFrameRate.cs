namespace EntityTypes {
    /// <summary>A frame rate of animation data (the frames a second a take was recorded or exported at).</summary>
    public readonly struct TimeFrameRate {
        public readonly double rate;

        public TimeFrameRate(int framesPerSecond) {
            rate = framesPerSecond;
        }
    }
}
