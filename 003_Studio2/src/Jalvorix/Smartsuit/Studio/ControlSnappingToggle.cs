/*
 * Presents the snapping flag of the nearest parent implementing IControlSnapping as a two-value
 * toggle state, where 0 means snapping on and 1 means off.
 */
using UnityEngine;

namespace Jalvorix.Smartsuit.Studio
{
    public class ControlSnappingToggle : MonoBehaviour, IToggleState
    {
        public int State
        {
            get
            {
                var snappable = GetComponentInParent<IControlSnapping>();
                return snappable.GetSnapping() ? 0 : 1; 
            }
            set
            {
                GetComponentInParent<IControlSnapping>().SetSnapping(value == 0);
            }
        }
    }
}
