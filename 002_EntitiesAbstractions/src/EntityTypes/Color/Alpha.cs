/*
 * A single alpha value wrapped in its own struct.
 */
namespace EntityTypes.Color {
    public struct Alpha {
        public float a;

        public Alpha(float a) {
            this.a = a;
        }
    }
}
