/*
 * Entry for one entity component: the view and display names use its Name, while the Name property
 * returns its FriendlyName. Each is null when no value is set.
 */
using Studio2.Scripts.Models;
using Entities.Components;

namespace Studio2.Scripts.Views.ComponentSelectorView.UI
{


    public class ComponentSelectorPopUpEntry : SelectedListDataViewEntryWithProperty<EntityComponent>
    { 
        protected override string ViewName => value?.Name;

        public override string displayName => value?.Name;
        public string Name => value?.FriendlyName;
    }
}
