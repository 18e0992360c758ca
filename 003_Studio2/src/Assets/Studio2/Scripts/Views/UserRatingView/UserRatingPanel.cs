/*
 * A survey panel that steps through its serialized questions in array order, collects answers
 * keyed by each question's mixpanel name, then shows a confirmation and closes itself after two
 * seconds. TrackActionAndTryShowPanel registers every action with the rating options, flagging
 * core actions, and then asks the registered panel instance to show. The panel opens only when
 * user feedback is enabled and the rating options agree. Opening registers the showing and starts
 * at question 0; closing sends any collected answers with the triggering action to tracking and
 * then clears them.
 */
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.UserRatingView
{
    public class UserRatingPanel : FloatingPanelSerializedProperty
    {
        #region fields

        /// <summary>
        /// Milliseconds, passed to Task.Delay.
        /// </summary>
        private const int DELAY_BEFORE_CLOSING = 2000;

        [SerializeField]
        private UserRatingQuestion[] questions;

        [SerializeField]
        private GameObject confirmationContainer;

        private UserRatingQuestion _currentQuestion;

        private UserRatingActions _trigger;

        private readonly Dictionary<string, string> _answers = new Dictionary<string, string>();

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager = default;

        #endregion fields

        #region static_methods

        public static void TrackActionAndTryShowPanel(UserRatingActions trigger)
        {
            StudioRuntimeUnity.playerPrefs.studioRatingOptions.RegisterAction(trigger.IsCoreUserAction());
            Get<UserRatingPanel>(FloatingPanelIdentity.USER_RATING_PANEL).TryShowPanel(trigger);
        }
        #endregion static_methods

        #region dynamic_methods

        public override FloatingPanelIdentity Identity =>
            FloatingPanelIdentity.USER_RATING_PANEL;

        /// <summary>
        /// Returns -1 while no question has been set. After the last answer it keeps the last
        /// question's index, because the done branch does not reset _currentQuestion.
        /// </summary>
        private int currentQuestionIndex => Array.IndexOf(questions, _currentQuestion);


        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();

            // Counts as shown before any question is answered, so closing the panel early still
            // counts.
            StudioRuntimeUnity.playerPrefs.studioRatingOptions.RegisterShown();
            //hide all elements
            foreach (var question in questions)
            {
                question.gameObject.SetActive(false);
            }
            confirmationContainer.SetActive(false);

            //set first question as active
            SetActiveQuestion(0);
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();

            if (_answers.Count > 0)
                _mixPanelTrackingManager.TrackUserRatingSurvey(_answers, _trigger);

            _answers.Clear();
        }

        private void UserRatingPanel_onQuestionAnswered(object sender, string answerText)
        {
            var question = (UserRatingQuestion)sender;
            var nextIndex = currentQuestionIndex + 1;

            // Mixpanel names must be unique across questions, because Dictionary.Add throws on a
            // repeated key.
            _answers.Add(question.GetMixpanelInputName(), answerText);

            SetActiveQuestion(nextIndex);
        }

        /// <summary>
        /// Any index outside the array means the survey is done. For example, with three questions,
        /// answering the third calls this with 3 and shows the confirmation.
        /// </summary>
        private async void SetActiveQuestion(int index)
        {
            //hide current question
            if (_currentQuestion != null)
            {
                _currentQuestion.gameObject.SetActive(false);
                // Unsubscribing keeps hidden questions from adding answers; only the active
                // question is listened to.
                _currentQuestion.onQuestionAnswered -= UserRatingPanel_onQuestionAnswered;
            }

            //show next question
            if (index >= 0 && index < questions.Length)
            {
                _currentQuestion = questions[index];
                _currentQuestion.gameObject.SetActive(true);
                _currentQuestion.onQuestionAnswered += UserRatingPanel_onQuestionAnswered;
            }
            //done!
            else
            {
                confirmationContainer.SetActive(true);
            }

            RaiseOnValueChanged();

            // The two-second delay lets the confirmation show before the panel closes itself.
            if (confirmationContainer.activeSelf)
            {
                await Task.Delay(DELAY_BEFORE_CLOSING);
                CloseFloatingPanel();
            }
        }

        public void TryShowPanel(UserRatingActions trigger)
        {
            if (!StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsUserFeedbackEnabled)
            {
                return;
            }

            if (!StudioRuntimeUnity.playerPrefs.studioRatingOptions.ShouldShowRatingPanel())
            {
                return;
            }

            _trigger = trigger;
            OpenFloatingPanel();
        }

        /// <summary>
        /// The close button is hidden while the confirmation is shown.
        /// </summary>
        public bool ShowCloseButton => !confirmationContainer.activeSelf;

        /// <summary>
        /// The current question is shown one-based; for example, the second of three questions
        /// shows "2/3".
        /// </summary>
        public string QuestionsProgressText => $"{currentQuestionIndex + 1}/{questions.Length}";

        #endregion dynamic_methods
    }    
}
