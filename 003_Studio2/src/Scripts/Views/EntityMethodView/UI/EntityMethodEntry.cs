/*
 * List entry that shows an entity method by name. Execute runs the method on the scene's selected
 * entity and does nothing when no entity is selected.
 */
using Assets.Studio2.Scripts.Views.SceneView;
using Entities;
using Entities.Enumerators;
using UnityEngine;

namespace Studio2.Scripts.Views.EntityMethodView.UI
{
    public class EntityMethodEntry : DataViewEntryWithProperty<EntityMethod>
    {
        protected override string ViewName => value.Name;
        public string MethodName => value.Name;

        public void Execute()
        {
            if(ScenePresenter.instance.TryGetSelectedEntity(out Entity e))
            {
                value.Execute(e);
            }
        }
    }
}
