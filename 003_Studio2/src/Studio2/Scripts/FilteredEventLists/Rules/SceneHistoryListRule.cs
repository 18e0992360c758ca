/*
 * Keeps only scene commands that have an action and can currently be undone or redone, ordered
 * oldest first by Timestamp.
 */
using System.Collections.Generic;
using System.Linq;
using StudioRuntimes;

namespace Studio2.Scripts.FilteredEventLists.Rules;

public class SceneHistoryListRule : FilteredEventListRule<StudioSceneCommand>
{
    public override IEnumerable<StudioSceneCommand> FilterList(IEnumerable<StudioSceneCommand> listToFilter)
    {
        // Commands with a null Action are dropped before the undo and redo flags are considered.
        return listToFilter.Where(x => x.Action != null && (x.IsUndoable || x.IsRedoable));
    }

    public override IEnumerable<StudioSceneCommand> LimitList(IEnumerable<StudioSceneCommand> listToLimit)
    {
        return listToLimit;
    }

    public override IEnumerable<StudioSceneCommand> SortList(IEnumerable<StudioSceneCommand> listToSort)
    {
        return listToSort.OrderBy(x => x.Timestamp);
    }
}
