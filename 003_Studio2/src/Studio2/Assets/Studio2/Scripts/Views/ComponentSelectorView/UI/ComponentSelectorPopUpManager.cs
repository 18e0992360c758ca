/*
 * Declares nothing new; it fixes the base select-list instancer to ComponentSelectorPopUpEntry
 * rows.
 */
using Studio2.Scripts.Models;
using Entities.Components;

namespace Studio2.Scripts.Views.ComponentSelectorView.UI
{
    public class ComponentSelectorPopUpManager : SelectListEntryGenericInstancer<ComponentSelectorPopUpEntry>
    {
    }
}
