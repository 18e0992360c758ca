/*
 * Edits a System.Numerics quaternion one component at a time. Each getter shows a component with
 * at most two decimals. Each setter rebuilds the quaternion with one parsed component replaced and
 * the other three kept.
 */
using System.Numerics;

namespace Studio2.Scripts.Views.DetailsView.UI.PropertyTypes
{
    public class QuaternionComponentPropertyTypeViewEntry : ComponentPropertyTypeViewEntry<Quaternion>
    {
        public bool IsReadonly => isReadOnlyBase;
        /// <summary>
        /// Display rounds, e.g. 0.7071 shows as 0.71, while the stored component keeps full
        /// precision.
        /// </summary>
        public string X => propertyValueT.X.ToString("0.##");

        public string Y => propertyValueT.Y.ToString("0.##");

        public string Z => propertyValueT.Z.ToString("0.##");

        public string W => propertyValueT.W.ToString("0.##");

        public void SetX(string value)
        {
            propertyValue = new Quaternion(float.Parse(value), propertyValueT.Y, propertyValueT.Z, propertyValueT.W);
            RaiseEventUpdateUIAndProperty(propertyValue);
        }

        public void SetY(string value)
        {
            propertyValue = new Quaternion(propertyValueT.X, float.Parse(value), propertyValueT.Z, propertyValueT.W);
            RaiseEventUpdateUIAndProperty(propertyValue);
        }

        public void SetZ(string value)
        {
            propertyValue = new Quaternion(propertyValueT.X, propertyValueT.Y, float.Parse(value), propertyValueT.W);
            RaiseEventUpdateUIAndProperty(propertyValue);
        }

        public void SetW(string value)
        {
            // Components are stored as typed; nothing rescales the quaternion to unit length.
            propertyValue = new Quaternion(propertyValueT.X, propertyValueT.Y, propertyValueT.Z, float.Parse(value));
            RaiseEventUpdateUIAndProperty(propertyValue);
        }
    }
}
