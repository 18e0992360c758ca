/*
 * Property view entry for Entity values, exposing only the read-only flag.
 */
using Entities;

namespace Studio2.Scripts.Views.DetailsView.UI.PropertyTypes
{
    public class EntityComponentPropertyTypeViewEntry : ComponentPropertyTypeViewEntry<Entity>
    {
        public bool IsReadOnly => isReadOnlyBase;
    }
}
