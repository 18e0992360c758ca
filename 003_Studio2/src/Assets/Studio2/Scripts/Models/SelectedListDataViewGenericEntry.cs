/*
 * Selectable list item whose value is any IEntrySelectable, labelled "Generic Item".
 */
using Entities.Abstractions.Generics;

namespace Studio2.Scripts.Models
{
    public sealed class SelectedListDataViewGenericEntry : SelectedListDataViewEntryWithProperty<IEntrySelectable>
    {
        public override string displayName => "Generic Item";
    }
}
