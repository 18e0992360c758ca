using Jalvorix.Configuration;

namespace Entities.Helper
{
    /// <summary>A feature switched on or off by the settings key "FeatureFlags.{Name}" (off when absent).</summary>
    public class FeatureFlag
    {
        public string Name { get; }
        public bool IsEnabled { get; private set; }

        public FeatureFlag(string name)
        {
            Name = name;
        }

        protected virtual string EnabledKey => $"FeatureFlags.{Name}";

        public virtual void SetEnabled(ISettings settings)
        {
            IsEnabled = settings.GetValue(EnabledKey, false);
        }
    }
}
