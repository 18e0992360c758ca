/*
 * Checks which right-panel tab is shown as the recording state and the scene history feature's
 * visibility change. PanelOnHistoryTab opens a scene and clicks a button wired to select the
 * history tab, and that choice is also saved to the player prefs.
 */
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel;
using Studio.Tests.Support;
using Studio2.Scripts.Managers;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class RightPanelTests : SceneTestBase
    {
        async Task<SceneRightPanel> PanelOnHistoryTab()
        {
            await OpenScene();
            var panel = View.Create<SceneRightPanel>();
            var tab = View.Create<Button>();
            tab.onClick.AddListener(() => panel.SetSelectedPanel(SceneViewRightPanelTabsEnum.SceneHistory));
            Scene.Click(tab);
            return panel;
        }

        [Fact]
        public async Task A_clicked_tab_is_kept_and_recording_shows_details_without_tabs_until_it_stops()
        {
            var panel = await PanelOnHistoryTab();
            Assert.True(panel.SceneHistorySelected);
            Assert.Equal(SceneViewRightPanelTabsEnum.SceneHistory, (SceneViewRightPanelTabsEnum)StudioRuntimeUnity.playerPrefs.sceneViewSelectedRightPanelTab);

            // Recording switches to details and hides the tabs; stopping brings back the tab
            // chosen before.
            StudioUIManager.uiContextManager.SetIsRecording(true);
            Assert.True(panel.DetailsPanelSelected);
            Assert.False(panel.ShowTabs);
            StudioUIManager.uiContextManager.SetIsRecording(false);

            Assert.True(panel.SceneHistorySelected && panel.ShowTabs);
        }

        [Fact]
        public async Task Hiding_the_scene_history_feature_while_its_tab_is_open_goes_back_to_details()
        {
            var panel = await PanelOnHistoryTab();
            // The feature flag is static, so its value is saved here and put back in finally.
            var visible = HideFeaturesManager.sceneHistory.isVisible.Value;
            try
            {
                // It is set to true first, so writing false is a change whatever value it had.
                HideFeaturesManager.sceneHistory.isVisible.Value = true;
                HideFeaturesManager.sceneHistory.isVisible.Value = false;
                Assert.True(panel.DetailsPanelSelected);
            }
            finally { HideFeaturesManager.sceneHistory.isVisible.Value = visible; }
        }
    }
}
