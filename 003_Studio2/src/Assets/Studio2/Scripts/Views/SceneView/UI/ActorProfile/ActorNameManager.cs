/*
 * Holds the actor name typed into a text input and tells listeners when it changes. Every change
 * goes through SetActorName, which raises onActorNameChanged and then the base value-changed
 * notification. The input's end-edit path trims the text first and skips unchanged names.
 * OnPanelOpen and SelectNameInputField move focus to the input.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
    public class ActorNameManager : SerializedPropertyBase
    {
        public bool IsActorNameValid => !string.IsNullOrWhiteSpace(ActorName);
        public string ActorName { get; private set; }

        public event System.EventHandler onActorNameChanged;

        [SerializeField] private TMP_InputField _characterNameInputField;

        /// <summary>
        /// Trimming before the comparison stops a padded copy of the current name from raising
        /// change events; for example "  Ana " with ActorName "Ana" does nothing.
        /// </summary>
        public void OnCharacterInputEnd(string value)
        {
            var trimmedName = value.Trim();
            if (trimmedName != ActorName)
            {
                SetActorName(trimmedName);
            }
        }

        /// <summary>
        /// Null is accepted, as ResetValues passes it, and that leaves IsActorNameValid false.
        /// </summary>
        public void SetActorName(string name)
        {
            ActorName = name;
            onActorNameChanged?.Invoke(this, System.EventArgs.Empty);
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Selects the actor name field if applicable when the panel is opened
        /// </summary>
        public void OnPanelOpen()
        {
            // Focus goes to the field only while the name is null or whitespace, so a panel that
            // already has a name opens unfocused.
            if (!IsActorNameValid)
            {
                SelectNameInputField();
            }
        }

        public void ResetValues()
        {
            SetActorName(null);
        }

        public void SelectNameInputField()
        {
            _characterNameInputField.Select();
        }

        /// <summary>
        /// Compares the event system's current selection with the input's GameObject.
        /// </summary>
        public bool IsSelected()
        {
            return EventSystem.current.currentSelectedGameObject == _characterNameInputField.gameObject;
        }
    }
}
