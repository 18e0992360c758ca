/*
 * An input field that enters editing only on a double click. OnSelect is emptied so that ordinary
 * selection does not start editing. OnPointerClick forwards to the base OnSelect only when
 * clickCount is 2.
 */
using TMPro;
using UnityEngine.EventSystems;

namespace Assets.Studio2.Scripts.UI.Inputs
{
    public class EditInputFieldOnDoubleClick : TMP_InputField
    {
        public override void OnPointerClick(PointerEventData eventData)
        {
            // Single and triple clicks do nothing, and the base click handling is never run.
            if (eventData.clickCount == 2)
            {
                base.OnSelect(eventData);
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {

        }
    }
}
