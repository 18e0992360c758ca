/*
 * Fixes the generic select list to IEntrySelectable, accepting any selectable entry.
 */
namespace Studio2.Scripts.Models
{
    public class SelectListGenericInstancer : SelectListEntryGenericInstancer<IEntrySelectable>
    {
    }
}
