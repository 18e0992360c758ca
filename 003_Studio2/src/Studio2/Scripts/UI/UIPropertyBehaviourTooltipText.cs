/*
 * Passes a property value, read as a string, to the text of the tooltip component on the same
 * object.
 */
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI;
using System;
using Assets.Studio2.Scripts.UI.Tooltip;
using UnityEngine;

namespace Studio2.Scripts.UI
{
    /// <summary>
    /// Guarantees that GetComponent in Awake finds the tooltip.
    /// </summary>
    [RequireComponent(typeof(TooltipInvokerWithText))]
    public class UIPropertyBehaviourTooltipText : UIPropertyBehaviour
    {
        public bool skipIfNull;
        private TooltipInvokerWithText _tooltip;

        protected override void Awake()
        {
            base.Awake();
            propertyType = PropertyType.String;
            _tooltip = GetComponent<TooltipInvokerWithText>();
            OnReadValueAsString.AddListener((tooltipText) =>
                        {
                            // With skipIfNull set, a null value keeps the previous tooltip text
                            // instead of passing null on.
                            if (tooltipText == null && skipIfNull) return;
                            _tooltip.SetTooltipInvokerText(tooltipText);
                        }
            );
        }
    }
}
