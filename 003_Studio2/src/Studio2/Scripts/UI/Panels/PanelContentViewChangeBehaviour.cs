/*
 * Binds an integer UI property to a set of panels so that only the entries whose index matches the
 * property's value are active. Awake marks the property as Int and routes every value read through
 * OnReadValueAsInt into Evaluate, which passes the value to each PanelIndexObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Studio2.Scripts.UI;
using UnityEngine.EventSystems;

namespace Assets.Studio2.Scripts.UI
{
    public class PanelContentViewChangeBehaviour : UIPropertyBehaviour
    {
        [Serializable]
        public class PanelIndexObject
        {
            [SerializeField]
            private GameObject panel;
            [SerializeField]
            private int index = -1;
            public void Evaluate(int value)
            {
                // An index left at its default of -1 matches only a value of -1, and entries that
                // share an index are all active together.
                panel.SetActive(index == value);
            }       
        }
        
        public List<PanelIndexObject> panels;
        protected override void Awake() {
            base.Awake();
            propertyType = PropertyType.Int;
            OnReadValueAsInt.AddListener(Evaluate);
        }

        public void Evaluate(int value)
        {
            // Switching between panel sets outside of play mode
            // would toggle inactive objects, so only evaluate while playing
            if (!Application.isPlaying)
            {
                return;
            }

            foreach (var panel in panels)
            {
                panel.Evaluate(value);
            }
        }
    }
}
