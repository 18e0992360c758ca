/*
 * Limits an integer to an inclusive range from min to max.
 */
namespace EntityMathematics {
    public static class Mathf {
        /// <summary>
        /// Min is tested first, so with min 5 and max 2, value 3 gives 5 and value 6 gives 2.
        /// </summary>
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    }
}
