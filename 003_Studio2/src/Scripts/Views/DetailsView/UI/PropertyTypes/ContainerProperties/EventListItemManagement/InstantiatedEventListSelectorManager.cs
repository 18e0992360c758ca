/*
 * Selectable list of Type entries; DeselectEntries clears the selected state of each built entry
 * in turn.
 */
using Studio2.Scripts.Models;

namespace Studio2.Scripts.Views.DetailsView.UI.PropertyTypes.ContainerProperties.EventListItemManagement
{
    public class InstantiatedEventListSelectorManager : SelectListEntryGenericInstancer<InstantiatedEventListSelectorEntry>
    {
        
        public void DeselectEntries()
        {
            foreach (var entry in entries)
            {
                entry.SetSelected(false);
            }
        }
    }
}
