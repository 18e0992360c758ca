/*
 * List entry showing an entity component, labelled and exposed by its friendly name.
 */
using Entities.Components;

namespace Studio2.Scripts.Views.GraphView.UI
{
    public class GraphFilterComponentViewEntry : DataViewEntryWithProperty<EntityComponent>
    {
        protected override string ViewName => value.FriendlyName;

        public string ComponentName => value.FriendlyName;
    }
}
