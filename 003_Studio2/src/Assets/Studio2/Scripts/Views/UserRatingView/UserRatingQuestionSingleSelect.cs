/*
 * A question that, on Awake, creates one option button per serialized option string under the
 * answers container. It forwards whichever option is selected as its answer. The min and max label
 * fields are only stored here for the view to read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.UserRatingView
{
    /// <summary>
    /// Component used to present multiple possible answers to the user, of which only one option can be selected
    /// </summary>
    public class UserRatingQuestionSingleSelect : UserRatingQuestion
    {
        protected override void Awake()
        {
            base.Awake();
            foreach (var item in options)
            {
                // Instantiates the prefab's GameObject and fetches its option component, so the
                // prefab must carry UserRatingQuestionOption.
                UserRatingQuestionOption option = Instantiate(optionPrefab.gameObject, answersContainer.transform).GetComponent<UserRatingQuestionOption>();
                option.SetText(item);
                option.onOptionSelected += QuestionOption_onOptionSelected;
                _instantiatedQuestions.Add(option);
            }
        }

        private void OnDestroy()
        {
            // Unsubscribes only from the instances this question created; it does not destroy
            // them.
            foreach (var item in _instantiatedQuestions)
            {
                item.onOptionSelected -= QuestionOption_onOptionSelected;
            }
        }

        private void QuestionOption_onOptionSelected(object sender, string answerText)
        {
            OnQuestionAnswered(answerText);
        }

        [SerializeField]
        private string[] options;
        [SerializeField]
        private UserRatingQuestionOption optionPrefab;
        [SerializeField]
        private GameObject answersContainer;

        private readonly List<UserRatingQuestionOption> _instantiatedQuestions = new List<UserRatingQuestionOption>();

        public bool ShowMinMaxLabels;
        public string MinLabelText;
        public string MaxLabelText;

    }
}
