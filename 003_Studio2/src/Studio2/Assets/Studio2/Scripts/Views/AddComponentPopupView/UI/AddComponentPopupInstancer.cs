/*
 * Fills the add-component popup with one entry per type produced by ComponentTypesEnumerator. In
 * Start, each type is wrapped in a ComponentType and the list is handed to the base instancer.
 */
using Entities.Enumerators.Exposed;
using Studio2.Scripts.Models;
using Studio2.Scripts.Models.Sources;
using System;

namespace Studio2.Scripts.Views.AddComponentPopupView.UI
{
    public class AddComponentPopupInstancer : EntryGenericInstancer<AddComponentTypeEntry>
    {
        protected void  Start()
        {
            var components = new Entities.Abstractions.Generics.EventList<ComponentType>();
            foreach (Type component in new ComponentTypesEnumerator())
            {
                components.Add(new ComponentType(component));
            }
            SetDataSource(components);
        }

    }
}
