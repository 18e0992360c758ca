/*
 * String property entry: text is stored and raised as given, with no parsing or trimming.
 */
namespace Studio2.Scripts.Views.DetailsView.UI.PropertyTypes
{
    public class StringComponentPropertyTypeViewEntry : ComponentPropertyTypeViewEntry<string>
    {
        public string StringValue => propertyValueT;
        public bool IsReadonly => isReadOnlyBase;
        public void SetString(string value)
        {
            propertyValue = value;
            RaiseEventUpdateUIAndProperty(value);
        }

    }
}
