/*
 * Floating panel that reports an edit option chosen for a container entry by raising
 * onEntrySelected with it; MoveEntry is the only place it is raised.
 */
using System;
using Jalvorix.Smartsuit.Studio;

namespace Studio2.Scripts.Views.DetailsView.UI.PropertyTypes.ContainerProperties.EventListItemManagement
{
    public class EditEntryContextMenu : FloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.EDIT_COMPONENT_EVENTLIST_ITEM_VIEW;

        public event EventHandler<EditContainerEntryOptions> onEntrySelected;

        public void MoveEntry(EditContainerEntryOptions option)
        {
            onEntrySelected?.Invoke(this, option);

        }

        
        
        
        
        
    }
}
