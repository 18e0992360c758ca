/*
 * One row of the add-component popup, showing a component type's title. AddComponentToEntity adds
 * that type to the selected actor's entity.
 */
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Models.Sources;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.Views.SceneView;
using UnityEngine;


namespace Studio2.Scripts.Views.AddComponentPopupView.UI
{
    public class AddComponentTypeEntry : DataViewEntryWithProperty<ComponentType>
    {
        public string Name => value.Title;
        [SerializeField] private HoveringDropdownOption hoverinDropdownOption;

        protected override string ViewName => value.Title;

        public void AddComponentToEntity()
        {
            if (ScenePresenter.instance.TryGetSelectedActor(out _, out var entity, out _, out _))
            {
                value.AddTo(entity);
            }
            
            // Runs whether or not an actor was selected, so the popup closes after every click.
            hoverinDropdownOption.HoverDisable();
            FloatingPanel.Close(FloatingPanelIdentity.ADD_COMPONENT_POPUP_VIEW);
        }
        
    }
}
