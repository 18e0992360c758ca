/*
 * Stretches a UI element into a line between two transforms. Each LateUpdate centers it at their
 * midpoint, rotates it to the angle from start to end, and scales its X by their distance over the
 * width recorded at Start. With start (0,0), end (100,100) and width 50, it sits at (50,50),
 * turned 45 degrees, with an X scale of about 2.83.
 */
using UnityEngine;

namespace Studio2.Scripts.Views.GraphView.UI
{
    public class UILookAt : MonoBehaviour
    {
        [SerializeField] private Transform start;
        [SerializeField] private Transform end;
        private RectTransform rectTransform;
        private Rect originalSize;

        private void Start()
        {
            rectTransform = UnityHelper.GetRectTransform(this);
            originalSize = rectTransform.rect;
        }

        void LateUpdate()
        {
            rectTransform.position = (end.position + start.position) / 2;
            float x = end.position.x - start.position.x;
            float angle = Mathf.Atan2(end.position.y - start.position.y, x);
            rectTransform.eulerAngles = new Vector3(0, 0, Mathf.Rad2Deg * angle);
            rectTransform.localScale = new Vector3((end.position - start.position).magnitude / originalSize.width, 1, 1);
        }
    }
}
