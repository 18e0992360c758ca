/*
 * Specializes the generic select-list instancer for enum selector entries and adds no members of
 * its own.
 */
using Studio2.Scripts.Models;
using Studio2.Scripts.Views.EnumSelectorView.UI;

namespace Studio2.Scripts.Views.EnumSelectorView
{
    public class EnumSelectorPopUpManager : SelectListEntryGenericInstancer<EnumSelectorEntry>
    {

    }
}
