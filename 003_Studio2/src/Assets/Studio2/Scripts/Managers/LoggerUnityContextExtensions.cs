using Serilog;

namespace Assets.Studio2.Scripts.Managers
{
    /// <summary>
    /// A destroyed Unity object compares equal to null, so it adds no tag.
    /// </summary>
    public static class LoggerUnityContextExtensions
    {
        /// <summary>Tags the logger's events with the Unity object they come from.</summary>
        public static ILogger WithUnityContext(this ILogger logger, UnityEngine.Object context) =>
            context == null ? logger : logger.ForContext("UnityContext", context.name);
    }
}
