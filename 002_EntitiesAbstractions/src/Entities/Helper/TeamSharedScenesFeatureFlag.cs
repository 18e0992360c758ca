using Jalvorix.Configuration;

namespace Entities.Helper
{
    /// <summary>Scenes shared with the whole team ("FeatureFlags.TeamSharedScenes.IsEnabled"); with
    /// "...UseOpenSceneAsViewer" other members' scenes open as a viewer.</summary>
    public class TeamSharedScenesFeatureFlag : FeatureFlag
    {
        public bool UseOpenSceneAsViewer { get; private set; }

        public TeamSharedScenesFeatureFlag() : base("TeamSharedScenes") { }

        protected override string EnabledKey => $"FeatureFlags.{Name}.IsEnabled";

        public override void SetEnabled(ISettings settings)
        {
            base.SetEnabled(settings);
            UseOpenSceneAsViewer = settings.GetValue($"FeatureFlags.{Name}.UseOpenSceneAsViewer", false);
        }
    }
}
