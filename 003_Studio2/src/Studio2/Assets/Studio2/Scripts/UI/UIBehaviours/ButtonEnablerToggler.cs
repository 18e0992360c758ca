/*
 * Enables or disables a Button and recolours its label from a bool property read through the
 * UIPropertyBehaviour base. Awake picks either the plain or the inverted bool event, so
 * invertedBool takes effect only if it is set before Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Studio2.Scripts.UI
{
    /// <summary>
    /// This class has the responsability to turn off a selected button
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ButtonEnablerToggler : UIPropertyBehaviour
    {

        #region Variables

        [SerializeField] public bool invertedBool = false;

        [Header("References")]
        [SerializeField] public Button button;

        [SerializeField] public TMP_Text buttonText;
        #endregion

        #region button text
        
        [Header("Button Text Colors")] [Tooltip("Color of the text when button is enabled")] [SerializeField]
        public Color32 buttonTextEnabledColor = new Color32(255,255,255,255);
        /// <summary>
        /// Uses the same white as the enabled colour but with alpha 25 of 255, so the label fades
        /// when the button is disabled.
        /// </summary>
        [Tooltip("Color of the text when button is disabled")] [SerializeField]
        public Color32 buttonTextDisabledColor = new Color32(255,255,255,25);


        #endregion
        
        protected override void Awake()
        {
            base.Awake();
            propertyType = PropertyType.Bool;
            // Replaces any button assigned in the inspector with the Button this object is
            // required to have.
            button = GetComponent<Button>();
            if (invertedBool)
            {
                OnReadValueAsInverseBool.AddListener(ToggleButton);
            }
            else
            {
                OnReadValueAsBool.AddListener(ToggleButton);
            }
        }

        #region methods

        [ContextMenu("EnableButton")]
        public void OnButtonEnable()
        {
            button.interactable = true;
            buttonText.color = buttonTextEnabledColor;
        }

        [ContextMenu("DisableButton")]
        public void OnButtonDisable()
        {
            button.interactable = false;
            buttonText.color = buttonTextDisabledColor;
        }

        /// <summary>
        /// Serves as the listener for both bool events: true enables the button, false disables it.
        /// </summary>
        public void ToggleButton(bool enabled)
        {
            if (enabled) OnButtonEnable();
            else OnButtonDisable();
        }

        #endregion
    }
}
