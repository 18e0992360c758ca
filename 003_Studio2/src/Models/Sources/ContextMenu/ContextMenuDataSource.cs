/*
 * Context menu item list whose contents can be replaced wholesale while remaining the same list
 * instance.
 */
using Entities.Abstractions.Generics;

namespace Studio2.Scripts.Models.Sources.ContextMenu
{
    public class ContextMenuDataSource : EventList<IContextMenuItem>
    {
        public void ResetWithDataSource(EventList<IContextMenuItem> entries)
        {
            Clear();
            AddRange(entries);
        }
    }
}
