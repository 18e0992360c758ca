/*
 * Clears the EventSystem selection whenever one of the listed input fields ends editing, so focus
 * leaves the field. Listeners are added in Awake and removed in OnDestroy, which skips destroyed
 * entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace Studio2.Scripts.UI.TextMeshUtilities
{
    public class TextMeshInputReturnFocusScript : MonoBehaviour
    {
        [SerializeField]
        private List<TMP_InputField> inputFieldComponent;
        
        private EventSystem currentEventSystem;

        private void Awake()
        {
            // The EventSystem current at Awake is cached, and every later clear goes to that
            // instance.
            currentEventSystem = EventSystem.current;

            foreach (var field in inputFieldComponent)
            {
                field.onEndEdit.AddListener(InputFieldComponent_OnFieldLostFocus);
            }
        }

        private void OnDestroy()
        {
            foreach (var field in inputFieldComponent)
            {
                if(field == null)
                    continue;
                field.onEndEdit.RemoveListener(InputFieldComponent_OnFieldLostFocus);
            }
        }

        private void InputFieldComponent_OnFieldLostFocus(string text)
        {
            SetEventSystemFocusToNullObject();
        }

        private void SetEventSystemFocusToNullObject()
        {
            // Skipped while the EventSystem is already changing its selection, because
            // SetSelectedGameObject cannot be called during that change.
            if (currentEventSystem.alreadySelecting)
                return;
            
            currentEventSystem.SetSelectedGameObject(null);
        }
    }
}
