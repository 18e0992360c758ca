/*
 * Shows a set of linked objects while the pointer is over this UI element and hides them again
 * when the pointer leaves or clicks. They start hidden. SetEnabled switches the component itself
 * and puts the objects in the opposite state, so disabling it leaves them shown.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS
{
    public class HoveringEnableDisable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [Header("Objects to enable/Disable on Hover")]
        public GameObject[] hoveringObjects;

        /// <summary>
        /// Hide everything at start so the objects appear only after a pointer enter.
        /// </summary>
        void Start()
        {
            SetActiveHoveringObjects(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            SetActiveHoveringObjects(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SetActiveHoveringObjects(false);
        }

        /// <summary>
        /// A click hides the objects even while the pointer is still over the element.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            SetActiveHoveringObjects(false);
        }

        public void SetEnabled(bool enabled)
        {
            this.enabled = enabled;
            SetActiveHoveringObjects(!enabled);
        }

        /// <summary>
        /// sets the active state for all linked hovering objects
        /// </summary>
        /// <param name="active">active state</param>
        public void SetActiveHoveringObjects(bool active)
        {
            // Every slot in the array must hold an object, because each one is dereferenced
            // without a check.
            foreach (var hoveringObject in hoveringObjects)
            {
                hoveringObject.SetActive(active);
            }
        }
    }
}
