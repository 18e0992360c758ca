/*
 * Outliner section for CoilPro items. It stays visible when no clip is active, or when the active
 * clip was recorded using Coil. ShowEmptyState is on when no entries are visible.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class SceneOutlinerInstancerCoilPro : SceneOutlinerInstancer
    {
        public override StudioRuntimes.Utilities.SceneElementType SceneElementType =>
            StudioRuntimes.Utilities.SceneElementType.CoilPro;

        public override void SetActiveClip(UIClip activeClip)
        {
            base.SetActiveClip(activeClip);
            IsVisible = activeClip == null ||
                        activeClip.IsRecordedUsingCoil;
            // Raised again because IsVisible changes after the base has already raised.
            RaiseOnValueChanged();
        }

        public bool ShowEmptyState => !HasVisibleEntries();
    }
}
