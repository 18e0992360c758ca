/*
 * Shows a dragged item's snapshot under the cursor. Each frame it moves its transform to the mouse
 * position, and the manager gives it a captured texture, a pivot and a canvas scale that set its
 * sprite and on-screen size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.UI.DragAndDrop
{
    public class DragAndDropFollowMouseBehaviour : MonoBehaviour
    {
        [SerializeField] private Image image = default;
        private RectTransform rectTransform;

        private void Update()
        {
            transform.position = Input.mousePosition;
        }

        public void SetObjectImageParameters(Texture2D senderTexture, Vector2 newPivot, float scaleFactor)
        {
            if (rectTransform == null)
                rectTransform = UnityHelper.GetRectTransform(this);

            image.sprite = Sprite.Create(senderTexture, new Rect(0.0f, 0.0f, senderTexture.width, senderTexture.height), Vector2.zero);

            // Dividing by the canvas scale factor turns pixel size into canvas units, e.g. a
            // 200x100 capture at scale 2 becomes 100x50.
            rectTransform.sizeDelta = new Vector2(senderTexture.width / scaleFactor, senderTexture.height / scaleFactor);
            rectTransform.pivot = newPivot;
        }
    }
}
