/*
 * Puts presets that cannot be modified first, in incoming order, followed by modifiable presets
 * ordered by creation time, oldest first.
 */
using System.Collections.Generic;
using System.Linq;
using StudioRuntimes.Presets;

namespace Studio2.Scripts.FilteredEventLists.Rules;

public class PresetsListRule : FilteredEventListRule<IStudioPreset>
{
    public override IEnumerable<IStudioPreset> FilterList(IEnumerable<IStudioPreset> listToFilter)
    {
        return listToFilter;
    }

    public override IEnumerable<IStudioPreset> LimitList(IEnumerable<IStudioPreset> listToLimit)
    {
        return listToLimit;
    }

    public override IEnumerable<IStudioPreset> SortList(IEnumerable<IStudioPreset> listToSort)
    {
        var default_presets = listToSort.Where(x => !x.CanBeModified).ToList();
        // Every modifiable preset must implement ICustomPreset, or Cast throws when ToList
        // enumerates. The source sequence is enumerated once here and once on the line above.
        var custom_presets = listToSort.Where(x => x.CanBeModified).Cast<ICustomPreset>().OrderBy(x => x.CreatedAt).ToList<IStudioPreset>();
        return default_presets.Concat(custom_presets);
    }
}
