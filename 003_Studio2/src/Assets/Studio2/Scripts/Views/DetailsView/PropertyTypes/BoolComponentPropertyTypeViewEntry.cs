/*
 * A view entry for a boolean property. ToggleBool flips the stored value through SetBool, which
 * stores the new value and raises both the edit event and the UI refresh.
 */
namespace Studio2.Scripts.Views.DetailsView.UI.PropertyTypes
{
    public class BoolComponentPropertyTypeViewEntry : ComponentPropertyTypeViewEntry<bool>
    {
        public bool BoolValue => propertyValueT;
        public bool IsReadOnly => isReadOnlyBase;

        public void ToggleBool()
        {
            SetBool(!BoolValue);
        }

        public void SetBool(bool value)
        {
            propertyValue = value;
            RaiseEventUpdateUIAndProperty(value);
        }
    }
}
