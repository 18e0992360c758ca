/*
 * Draws one selectable color swatch that reacts to pointer hover and click. While unselected,
 * hover shrinks the swatch to 0.66 scale and exit restores it to full size. A click raises
 * onSelect. SetSelected fixes the small scale and shows the outline, and a selected swatch ignores
 * hover and clicks until SetSelected(false) restores it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
    public class ActorProfileColorOption : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public event EventHandler onSelect;

        [SerializeField] private RectTransform colorRectTransform;
        [SerializeField] private GameObject outline;
        [SerializeField] private Image colorImage;

        /// <summary>
        /// Read straight from the image, so it always matches the color last given to SetColor.
        /// </summary>
        [HideInInspector]
        public Color currentColor
        {
            get
            {
                return colorImage.color;
            }
        }

        private float sizeSmall = 0.66f;
        private float sizeNormal = 1f;

        private bool isSelected = false;

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicking the swatch that is already selected raises nothing, so listeners only see
            // real changes.
            if (!isSelected)
            {
                onSelect?.Invoke(this, EventArgs.Empty);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!isSelected)
            {
                colorRectTransform.localScale = new Vector3(sizeSmall, sizeSmall, sizeSmall);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!isSelected)
            {
                colorRectTransform.localScale = new Vector3(sizeNormal, sizeNormal, sizeNormal);
            }
        }

        /// <summary>
        /// Selected keeps the small hover scale, so the swatch does not jump when the pointer
        /// leaves after a click.
        /// </summary>
        public void SetSelected(bool value)
        {
            if (value)
            {
                isSelected = true;
                colorRectTransform.localScale = new Vector3(sizeSmall, sizeSmall, sizeSmall);
                outline.SetActive(true);
            }
            else
            {
                isSelected = false;
                colorRectTransform.localScale = new Vector3(sizeNormal, sizeNormal, sizeNormal);
                outline.SetActive(false);
            }
        }

        public void SetColor(Color color)
        {
            colorImage.color = color;
        }
    }
}
