using System;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.UserRatingView
{
    /// <summary>
    /// The currently avilable questions. override with your own implementation and place it in the panel
    /// </summary>
    public class UserRatingQuestion: SerializedPropertyBase
    {
        /// <summary>
        /// Raised with the answer text. UserRatingPanel listens only while this question is
        /// current.
        /// </summary>
        public event EventHandler<string> onQuestionAnswered;

        public void OnQuestionAnswered(string answerText)
        {
            onQuestionAnswered?.Invoke(this, answerText);
        }

        /// <summary>
        /// Used as the answer key, so each question in a panel needs a distinct name.
        /// </summary>
        public string GetMixpanelInputName() { return mixpanelName; }

        [SerializeField]
        private string mixpanelName;
    }
}
