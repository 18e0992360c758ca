/*
 * On every enable, sets this object's Canvas sortingOrder to overrideValue above the order
 * reported by the nearest StudioCanvas found by GetComponentInParent. For example, a parent order
 * of 10 with an override of 1 gives 11. The Canvas is looked up on the first enable and kept after
 * that.
 */
using UnityEngine;
using Studio.Scripts.Jalvorix.UI;

namespace Assets.Studio2.Scripts.UI
{
    public class ParentCanvasOrderOverrideBehaviour : MonoBehaviour
    {
        private Canvas canvas;

        [Tooltip("Add how many steps to add in existing parent canvas")]
        [SerializeField]
        private int overrideValue = 1;

        private void OverrideParentCanvasOrdering()
        {
            int value = GetComponentInParent<StudioCanvas>().GetThisCanvasOrder();

            // Without a Canvas on this object, the parent order is still read but nothing is set.
            if (canvas != null)
            {
                canvas.sortingOrder = value + overrideValue;
            }
        }

        private void OnEnable()
        {
            if (canvas == null)
            {
                GetReferenceToCanvas();
            }

            OverrideParentCanvasOrdering();
        }

        private void GetReferenceToCanvas()
        {
            canvas = GetComponent<Canvas>();
        }
    }
}
