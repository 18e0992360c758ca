/*
 * A free-text question. Submitting the input field or calling SubmitAnswer sends its current text,
 * which may be empty, as the answer. Every edit raises value changed, so SubmitButtonText shows
 * Skip for empty text and Submit otherwise.
 */
using UnityEngine;
using TMPro;

namespace Assets.Studio2.Scripts.Views.UserRatingView
{
    /// <summary>
    /// Input field used to receive feedback from the user
    /// </summary>
    public class UserRatingQuestionMultiLineText : UserRatingQuestion
    {
        protected override void Awake()
        {
            base.Awake();
            inputField.onSubmit.AddListener((a) => { SubmitAnswer(); });
            inputField.onValueChanged.AddListener((a) => { RaiseOnValueChanged(); });
        }

        private void OnDestroy()
        {
            inputField.onSubmit.RemoveAllListeners();
            inputField.onValueChanged.RemoveAllListeners();
        }

        public void SubmitAnswer()
        {
            OnQuestionAnswered(inputField.text);
        }

        public string SubmitButtonText => inputField.text.Length == 0 ? "Skip" : "Submit";

        [SerializeField]
        private TMP_InputField inputField;
    }
}
