/*
 * Holds the program's feature flags as shared static instances. Each flag stays off until
 * SetEnabled reads its key from settings, and UIFlags wraps the flags for display.
 */
using System.Linq;

namespace Entities.Helper
{
    /// <summary>The features the settings switch on; MainInitializer reads them at start.</summary>
    public static class FeatureFlags
    {
        public static readonly FeatureFlag NewSyncingFramework = new FeatureFlag(nameof(NewSyncingFramework));
        public static readonly TeamSharedScenesFeatureFlag TeamSharedScenes = new TeamSharedScenesFeatureFlag();
        public static readonly FeatureFlag EntitiesResilience = new FeatureFlag(nameof(EntitiesResilience));
        public static readonly FeatureFlag NewFootLocks = new FeatureFlag(nameof(NewFootLocks));

        /// <summary>
        /// Each read builds new wrappers, but a wrapper reads its flag live, so it reflects the
        /// state after SetEnabled; a flag left out of this array never shows in the UI.
        /// </summary>
        public static FeatureFlagForUI[] UIFlags =>
            new[] { NewSyncingFramework, TeamSharedScenes, EntitiesResilience, NewFootLocks }
                .Select(flag => new FeatureFlagForUI(flag)).ToArray();
    }
}
