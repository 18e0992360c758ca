/*
 * Shows the panels whose index matches an integer passed to Evaluate and hides the rest, cycling
 * the matching panel through inactive and active again on every call. Entries that share an index
 * are all shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Assets.Studio2.Scripts.UI
{
    public class PanelContentViewChangeHandler : MonoBehaviour
    {
        [System.Serializable]
        public class PanelIndexObject
        {
            [SerializeField]
            private GameObject panel;
            [SerializeField]
            private int index = -1;
            public void Evaluate(int value)
            {
                // toggle off and on again to force the panel to reset
                panel.SetActive(index == value);
                // A panel that does not match ends up inactive after all three calls.
                panel.SetActive(false);
                panel.SetActive(index == value);
            }       
        }
        
        [SerializeField]
        private List<PanelIndexObject> panels;
        
        public void Evaluate(int value)
        {
            foreach (var panel in panels)
            {
                panel.Evaluate(value);
            }
        }
    }
}
