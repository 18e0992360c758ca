/*
 * Reapplies the configured sibling placement every frame from Update.
 */
using UnityEngine;

namespace Assets.Studio2.Scripts.UI
{
    public class SiblingReorderingBehaviourOnUpdate : SiblingReorderingBehaviourBase
    {
        private void Update()
        {
            SetCorrectSiblingOrder();
        }
    }
}
