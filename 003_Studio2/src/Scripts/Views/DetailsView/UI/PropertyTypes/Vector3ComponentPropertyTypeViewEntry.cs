/*
 * Edits a System.Numerics Vector3 per axis. Getters show each axis with at most two decimals, and
 * each setter parses one axis and rebuilds the vector with the other two kept.
 */
using System.Numerics;

namespace Studio2.Scripts.Views.DetailsView.UI.PropertyTypes
{
    public class Vector3ComponentPropertyTypeViewEntry : ComponentPropertyTypeViewEntry<Vector3>
    {
        public bool IsReadonly => isReadOnlyBase;
        public string X => propertyValueT.X.ToString("0.##");

        public string Y => propertyValueT.Y.ToString("0.##");

        public string Z => propertyValueT.Z.ToString("0.##");


        public void SetX(string value)
        {
            // float.Parse throws on text that is not a number, so the vector stays as it was.
            propertyValue = new Vector3(float.Parse(value), propertyValueT.Y, propertyValueT.Z);
            RaiseEventUpdateUIAndProperty(propertyValue);
        }

        public void SetY(string value)
        {
            propertyValue = new Vector3(propertyValueT.X, float.Parse(value), propertyValueT.Z);
            RaiseEventUpdateUIAndProperty(propertyValue);
        }

        public void SetZ(string value)
        {
            propertyValue = new Vector3(propertyValueT.X, propertyValueT.Y, float.Parse(value));
            RaiseEventUpdateUIAndProperty(propertyValue);
        }
    }
}
