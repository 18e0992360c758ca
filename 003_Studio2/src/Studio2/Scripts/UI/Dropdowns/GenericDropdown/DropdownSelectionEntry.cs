using Assets.Studio2.Scripts.Models.Sources;
using Studio2.Scripts.Models;

namespace Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown
{
    /// <summary>One row of the generic dropdown: the option's name, shown locked (with its tooltip) when it is; a locked row is
    /// still picked, so its field can open the paywall.</summary>
    public class DropdownSelectionEntry : SelectedListDataViewEntryWithProperty<GenericDropdownOption>
    {
        public override string displayName => value.Name;
        public bool IsLocked => value.IsLocked;
        public string LockedTooltip => value.LockedTooltip;
    }
}
