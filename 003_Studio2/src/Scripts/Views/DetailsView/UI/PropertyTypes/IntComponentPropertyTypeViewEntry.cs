/*
 * Int property entry: shows the value as a plain integer and parses typed text back.
 */
namespace Studio2.Scripts.Views.DetailsView.UI.PropertyTypes
{
    public class IntComponentPropertyTypeViewEntry : ComponentPropertyTypeViewEntry<int>
    {
        
        
        public string IntValue => propertyValueT.ToString("0");
        public bool IsReadonly => isReadOnlyBase;
        
        public void SetInt(string value)
        {
            // Text such as "1.5" makes int.Parse throw.
            propertyValue = int.Parse(value);;
            RaiseEventUpdateUIAndProperty(propertyValue);
        }

    }
}
