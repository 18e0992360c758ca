/*
 * Checks the user rating survey from start to finish: with feedback enabled, the panel stays
 * hidden through nine tracked core actions and appears on the tenth. It then steps through a
 * single-select rating question and a multi-line comment question, showing progress as answered
 * over total. The progress text, the comment's Skip label while it is empty, the thank-you state
 * and the stored should-show flag are asserted in that order.
 */
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.UserRatingView;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Dashboard
{
    public class UserRatingTests : DashboardTestBase
    {
        [Fact]
        public async Task Survey_waits_for_ten_core_actions_then_asks_its_questions_in_turn_and_closes_after_thanking()
        {
            await Boot();
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsUserFeedbackEnabled.Value = true;
            var rating = View.Create<UserRatingQuestionSingleSelect>(q =>
            {
                Scene.Set(q, "options", new[] { "1", "2", "3", "4", "5" });
                Scene.Set(q, "optionPrefab", View.Prefab<UserRatingQuestionOption>());
                Scene.Set(q, "mixpanelName", "rating");
            });
            var comment = View.Create<UserRatingQuestionMultiLineText>(q => Scene.Set(q, "mixpanelName", "comment"));
            var panel = OnCanvas<UserRatingPanel>(p => Scene.Set(p, "questions", new UserRatingQuestion[] { rating, comment }));

            for (int i = 0; i < 9; i++)
                UserRatingPanel.TrackActionAndTryShowPanel(UserRatingActions.CALIBRATION_SUCCESS);
            Assert.False(panel.IsVisible);
            UserRatingPanel.TrackActionAndTryShowPanel(UserRatingActions.CALIBRATION_SUCCESS);
            Assert.True(panel.IsVisible);
            Assert.Equal("1/2", panel.QuestionsProgressText);

            // Index 3 picks the fourth of the five options; clicking it answers the rating and
            // moves the panel on to the comment.
            Scene.Click(rating.GetComponentsInChildren<UserRatingQuestionOption>()[3].GetComponentInChildren<Button>());
            Assert.Equal("2/2", panel.QuestionsProgressText);
            // Nothing has been typed into the comment, so its button offers to skip rather than
            // submit.
            Assert.Equal("Skip", comment.SubmitButtonText);
            comment.SubmitAnswer();
            Assert.False(panel.ShowCloseButton); // the thank-you shows
            await Until(() => !panel.IsVisible);
            // Once the survey is answered, the stored rating options no longer ask for the panel.
            Assert.False(StudioRuntimeUnity.playerPrefs.studioRatingOptions.ShouldShowRatingPanel());
        }
    }
}
