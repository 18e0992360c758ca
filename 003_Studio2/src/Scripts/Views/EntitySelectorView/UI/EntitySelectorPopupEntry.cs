/*
 * A popup list entry for an entity, shown and named by the entity's name, or null when it has no
 * entity.
 */
using Entities;
using Studio2.Scripts.Models;

namespace Studio2.Scripts.Views.EntitySelectorView.UI
{
    public class EntitySelectorPopupEntry : SelectedListDataViewEntryWithProperty<Entity>
    {
        protected override string ViewName => value?.name;

        public override string displayName => value?.name;
        public string Name => value?.name;
    }
}
