/*
 * Names move and delete options, and a struct carrying an old and a new index.
 */
namespace Studio2.Scripts.Views.DetailsView.UI.PropertyTypes.ContainerProperties.EventListItemManagement
{
    public enum EditContainerEntryOptions
    {
        MoveUp, MoveToTop, MoveDown, MoveToBottom, Delete
    }
    
    public struct SetIndex
    {
        public int oldIndex;
        public int newIndex;
    }
}
