/*
 * Moves this object among its siblings to a configured placement (first, last or a custom index)
 * each time SetCorrectSiblingOrder is called. It does nothing when the object is already in place.
 * The class has no Unity message of its own, so derived classes decide when the call happens.
 */
using UnityEngine;

namespace Assets.Studio2.Scripts.UI
{
    public class SiblingReorderingBehaviourBase : MonoBehaviour
    {
        [SerializeField]
        private Placement persistentSiblingOrder;
        [Tooltip("Only used if persistentSiblingOrder = CUSTOM")]
        [SerializeField]
        private int preferredSiblingIndex;

        /// <summary>
        /// Holds only the index read at the start of the most recent call.
        /// </summary>
        private int currentSiblingIndex; // Updated on SetCorrectSiblingOrder()

        public void SetCorrectSiblingOrder()
        {
            currentSiblingIndex = transform.GetSiblingIndex();
            switch(persistentSiblingOrder)
            {
                case Placement.FIRST:
                    if(currentSiblingIndex == 0)
                    {
                        break;
                    }
                    transform.SetAsFirstSibling();
                    break;
                
                case Placement.LAST:
                    // LAST and CUSTOM read transform.parent, so they need a parent.
                    if(currentSiblingIndex == transform.parent.childCount - 1)
                    {
                        break;
                    }
                    transform.SetAsLastSibling();
                    break;
                
                case Placement.CUSTOM:
                    // The preferred index is clamped to the current child range, so 8 with four
                    // children gives 3 and a negative value gives 0.
                    int correctedPreferredSiblingIndex = Mathf.Clamp(preferredSiblingIndex, 0, transform.parent.childCount - 1);
                    if(currentSiblingIndex != correctedPreferredSiblingIndex)
                    {
                        transform.SetSiblingIndex(correctedPreferredSiblingIndex);
                    }
                    break;
            }
        }
    }
}
