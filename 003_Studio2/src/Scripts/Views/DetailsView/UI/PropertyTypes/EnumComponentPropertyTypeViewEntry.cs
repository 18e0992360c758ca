/*
 * Edits an enum property through a floating selector panel. Start listens for the hook opening a
 * panel. Each opened panel gets this entry's allowed values and is watched for a pick and for
 * closing. A pick stores the value and raises the update. Closing detaches both panel handlers, so
 * a reused panel no longer reaches this entry.
 */
using System;
using Entities.Abstractions.Generics;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.Views.EnumSelectorView.UI;
using UnityEngine;

namespace Studio2.Scripts.Views.DetailsView.UI.PropertyTypes
{
    public class EnumComponentPropertyTypeViewEntry : ComponentPropertyTypeViewEntry<Enum>
    {
        private readonly EventList<Enum> datasource = new EventList<Enum>();
        [SerializeField]
        private FloatingPanelHookOnRequest hookRequest;

        private void Start()
        {
            hookRequest.onPanelOpened+=HookRequest_onPanelOpened;
            
            RaiseOnValueChanged();
        }

        private void OnDestroy()
        {
            if (hookRequest!=null)
            {
                hookRequest.onPanelOpened-=HookRequest_onPanelOpened;
            }
        }

        /// <summary>
        /// The opened panel is cast to EnumSelectorPanel, so the hook must only open that panel
        /// type.
        /// </summary>
        private void HookRequest_onPanelOpened(object sender, FloatingPanel e)
        {
            (e as EnumSelectorPanel).SetData(datasource);
                
            (e as EnumSelectorPanel).onPanelClose+=EnumSelectorPanel_onPanelClose;
            (e as EnumSelectorPanel).onEnumSelected+=EnumSelectorPanel_onEnumSelected;
        }
        
        private void EnumSelectorPanel_onEnumSelected(object sender, Enum e)
        {
            propertyValue = e;
            RaiseEventUpdateUIAndProperty(e);
        }

        private void EnumSelectorPanel_onPanelClose(object sender, EventArgs e)
        {
            (sender as EnumSelectorPanel).onEnumSelected-=EnumSelectorPanel_onEnumSelected;
            (sender as EnumSelectorPanel).onPanelClose-=EnumSelectorPanel_onPanelClose;
        }

        public Enum EnumValue => propertyValueT;
        public bool IsReadonly => isReadOnlyBase;

        /// <summary>
        /// Copies values into the same list handed to the panel, so a refill before opening is what
        /// the panel shows.
        /// </summary>
        public void InitializeEnumDropDown(EventList<Enum> enums)
        {
            datasource.Clear();
            datasource.AddRange(enums);
        }

        public string EnumString => propertyValue.ToString();
        
        
    }
}
