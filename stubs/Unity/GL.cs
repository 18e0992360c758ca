// Stands in for UnityEngine.GL: the low-level render state the program sets; the renderer stand-in draws nothing,
// so the state is only held.
namespace UnityEngine
{
    public static class GL
    {
        /// <summary>Whether front and back faces swap for the cameras rendering now (set for a mirrored view).</summary>
        public static bool invertCulling { get; set; }
    }
}
