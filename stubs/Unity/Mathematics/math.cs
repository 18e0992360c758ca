// Stands in for Unity.Mathematics.math: the functions the code calls.
#pragma warning disable CS8981 // the vendor's lower-case name
namespace Unity.Mathematics
{
    public static class math
    {
        public const float EPSILON = 1.1920929E-7f;

        /// <summary>Maps x from the range [a, b] onto [c, d], unclamped.</summary>
        public static float remap(float a, float b, float c, float d, float x) => c + (x - a) / (b - a) * (d - c);
        public static double remap(double a, double b, double c, double d, double x) => c + (x - a) / (b - a) * (d - c);
    }
}
