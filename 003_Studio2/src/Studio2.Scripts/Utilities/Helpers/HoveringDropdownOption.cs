/*
 * Shows and hides hover images on a dropdown option in response to pointer events. Entering turns
 * each image in hoverTogglableImages on. Fully leaving turns them off, and so does a press when
 * resetOnClick is set. HoverEnable and HoverDisable can also be called directly.
 */
namespace Assets.Studio2.Scripts.UI
{
    using global::Studio2.Scripts.Models;
    using TMPro;
    using JetBrains.Annotations;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    [UsedImplicitly]
    public class HoveringDropdownOption : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        [Header("EntryScript if applied")]
        [Tooltip("Leave null if not applied (type of SelectedListDataViewEntryWithProperty<string>)")]
        [SerializeField]
        private SelectedListDataViewEntryWithProperty<string> entryScript;

        [Header("Backround Hover Image")]
        // Used to hide the background inside of the non selected options
        [Tooltip("The gameobject that contains the hover image component")]
        [SerializeField]
        private Image[] hoverImage;

        [Tooltip("The gameobjects that contains the hover image component to be toggled")]
        [SerializeField]
        private Image[] hoverTogglableImages;

        [Tooltip("Multiple Texts inside the button")]
        [SerializeField]
        private TMP_Text[] Texts;


        public bool resetOnClick;

        public void OnPointerExit(PointerEventData eventData)
        {
            // fullyExited is false when the pointer has only moved onto a child, so the highlight
            // stays while the pointer is over the option's own contents.
            if (!eventData.fullyExited)
            {
                return;
            }

            HoverDisable();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            HoverEnable();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (resetOnClick) { HoverDisable(); }
        }

        public void HoverEnable()
        {
            SetHoverableImages(true);
        }

        public void HoverDisable()
        {
            SetHoverableImages(false);
        }

        private void SetHoverableImages(bool activeState)
        {
            // A null array is skipped. Images are shown and hidden by activating their
            // GameObjects, not by enabling the Image components.
            if (hoverTogglableImages != null)
            {
                foreach (Image image in hoverTogglableImages)
                {
                    image.gameObject.SetActive(activeState);
                }
            }
        }
    }
}
