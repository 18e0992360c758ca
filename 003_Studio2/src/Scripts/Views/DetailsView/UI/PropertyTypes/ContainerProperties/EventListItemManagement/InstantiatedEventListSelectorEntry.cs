/*
 * List entry for a Type, labelled with Type.Name, the short name without its namespace.
 */
using System;
using Studio2.Scripts.Models;

namespace Studio2.Scripts.Views.DetailsView.UI.PropertyTypes.ContainerProperties.EventListItemManagement
{
    public class InstantiatedEventListSelectorEntry : SelectedListDataViewEntryWithProperty<Type>
    {
        public override string displayName => value.Name;
    }
}
