/*
 * A view entry for a colour property, shown as three text channels. Each setter parses one channel
 * from text, copies the current colour with that channel replaced, stores the copy and raises it
 * as an edit.
 */
using EntityTypes;

namespace Studio2.Scripts.Views.DetailsView.UI.PropertyTypes
{
    using EntityTypes;

    public class ColorComponentPropertyTypeViewEntry : ComponentPropertyTypeViewEntry<EntityTypes.Color.Color>
    {
        /// <summary>
        /// Channels are shown with at most two decimals, so 0.456 shows as "0.46" and 1 shows as
        /// "1".
        /// </summary>
        public string R => propertyValueT.r.ToString("0.##");
        public string G => propertyValueT.g.ToString("0.##");
        public string B => propertyValueT.b.ToString("0.##");

        public bool IsReadonly => isReadOnlyBase;

        public void SetR(string value)
        {
            var data = propertyValueT;
            // float.Parse follows the current culture and throws on empty or non-numeric text
            // before propertyValue is touched, so the stored colour stays as it was.
            data.r = float.Parse(value);
            data.g = propertyValueT.g;
            data.b = propertyValueT.b;
            propertyValue = data;
            RaiseEventUpdateUIAndProperty(propertyValue);
        }

        public void SetG(string value)
        {
            var data = propertyValueT;
            data.r = propertyValueT.r;
            data.g = float.Parse(value);
            data.b = propertyValueT.b;
            propertyValue = data;
            RaiseEventUpdateUIAndProperty(propertyValue);
        }

        public void SetB(string value)
        {
            var data = propertyValueT;
            data.r = propertyValueT.r;
            data.g = propertyValueT.g;
            data.b = float.Parse(value);
            propertyValue = data;
            RaiseEventUpdateUIAndProperty(propertyValue);
        }
    }
}
