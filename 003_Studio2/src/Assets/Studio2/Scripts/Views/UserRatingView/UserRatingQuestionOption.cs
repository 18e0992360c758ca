/*
 * A single answer button. Clicking it raises onOptionSelected with its OptionText. SetText stores
 * the label and raises value changed so bound UI shows it. The click listener is added in Awake
 * and removed again on destroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace Assets.Studio2.Scripts.Views.UserRatingView
{
    /// <summary>
    ///  Component to be instantiated in <see cref="UserRatingQuestionSingleSelect"/> question, not to be used independently
    /// </summary>
    public class UserRatingQuestionOption : SerializedPropertyBase
    {
        protected override void Awake()
        {
            base.Awake();
            button.onClick.AddListener(SelectOption);
        }

        private void OnDestroy()
        {
            button.onClick.RemoveListener(SelectOption);
        }

        public void SelectOption()
        {
            onOptionSelected?.Invoke(this, OptionText);
        }

        public void SetText(string text)
        {
            OptionText = text;
            RaiseOnValueChanged();
        }

        public string OptionText;

        public event EventHandler<string> onOptionSelected;

        public Button button;
    }
}
