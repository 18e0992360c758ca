/*
 * Creates the property entries of a container list and turns each entry's edit request into an
 * index-based event. Entries report Delete or a move option. The handler reads the entry's item
 * index and raises onRemoveEntry with it, or onReArrangeEntry with the old and computed new index,
 * leaving range checks to whoever listens.
 */
using System;
using Studio2.Scripts.Models;
using Studio2.Scripts.Views.DetailsView.UI.StudioComponentPropertyEntry;

namespace Studio2.Scripts.Views.DetailsView.UI.PropertyTypes.ContainerProperties.EventListItemManagement
{
    public class EventListComponentPropertiesItemsManager : EntryGenericInstancer<StudioComponentPropertyEntry.StudioComponentPropertyEntry>
    {
        
        public event EventHandler<int> onRemoveEntry;
        public event EventHandler<SetIndex> onReArrangeEntry;


        private bool editableEntries;
        private bool reorderableEntries;


        /// <summary>
        /// Flags are read only when an entry is created, so they must be set before the data source
        /// fills; entries already built keep their old settings.
        /// </summary>
        public void SetEditableEntries(bool editable, bool reorderable)
        {
            editableEntries = editable;
            reorderableEntries = reorderable;
        }

        protected override void OnEntryToBeCreated(StudioComponentPropertyEntry.StudioComponentPropertyEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.SetRemovable(editableEntries, reorderableEntries);
            entry.onEditComponent += Entry_onEditComponent;
        }

        private void Entry_onEditComponent(object sender, EditContainerEntryOptions e)
        {
            var item = (sender as StudioComponentPropertyEntry.StudioComponentPropertyEntry).value;

            switch (e)
            {
                case EditContainerEntryOptions.Delete:
                    onRemoveEntry?.Invoke(this, item.index);
                    break;
                case EditContainerEntryOptions.MoveUp:
                    // No clamping: MoveUp on index 0 yields newIndex -1, and MoveDown on the last
                    // item yields one past the end.
                    onReArrangeEntry?.Invoke(this, new SetIndex(){oldIndex= item.index,newIndex=item.index-1});
                    break;
                case EditContainerEntryOptions.MoveToTop:
                    onReArrangeEntry?.Invoke(this, new SetIndex(){oldIndex= item.index,newIndex=0});
                    break;
                case EditContainerEntryOptions.MoveDown:
                    onReArrangeEntry?.Invoke(this, new SetIndex(){oldIndex= item.index,newIndex=item.index+1});
                    break;
                case EditContainerEntryOptions.MoveToBottom:
                    // Bottom is the last slot among built entries; with 5 entries that is newIndex
                    // 4.
                    onReArrangeEntry?.Invoke(this, new SetIndex(){oldIndex= item.index,newIndex=entries.Count-1});
                    break;
                
                
            }


        }
        

        public void UpdateChildrenValues(string path)
        {
            foreach (var entry in entries)
            {
                entry.UpdateValues(path);
            }
        }
        
    }
}
