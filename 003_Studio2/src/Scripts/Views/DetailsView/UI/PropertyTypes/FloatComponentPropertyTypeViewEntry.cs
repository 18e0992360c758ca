/*
 * Float property entry: shows the value with at most two decimals and parses typed text back.
 */
namespace Studio2.Scripts.Views.DetailsView.UI.PropertyTypes
{
    public class FloatComponentPropertyTypeViewEntry : ComponentPropertyTypeViewEntry<float>
    {
        
        
        public string FloatValue => propertyValueT.ToString("0.##");
        public bool IsReadonly => isReadOnlyBase;
        
        public void SetFloat(string value)
        {
            
            // float.Parse throws on non-numeric text, leaving the value unchanged.
            propertyValue = float.Parse(value);;
            RaiseEventUpdateUIAndProperty(propertyValue);
        }

    }
}
