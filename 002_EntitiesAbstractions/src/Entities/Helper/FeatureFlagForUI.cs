using System;

namespace Entities.Helper
{
    /// <summary>A feature flag as the UI's FeatureFlagBehaviour lists it.</summary>
    [Serializable]
    public class FeatureFlagForUI
    {
        private readonly FeatureFlag _flag;

        public FeatureFlagForUI(FeatureFlag flag)
        {
            _flag = flag;
        }

        public string Name => _flag.Name;

        public bool IsEnabled() => _flag.IsEnabled;
    }
}
