/*
 * Extension method that uses reflection to report whether a UserRatingActions value's enum field
 * carries CoreUserActionAttribute.
 */
using System;
using System.Reflection;

namespace Assets.Studio2.Scripts.Views.UserRatingView
{
    public static class CoreUserActionAttributeHelper
    {
        public static bool IsCoreUserAction(this UserRatingActions value)
        {
            var type = value.GetType();
            // Enum.GetName returns null for values with no named field, such as undefined numeric
            // casts, and those values count as non-core.
            var name = Enum.GetName(type, value);
            if (name == null)
            {
                return false;
            }
            var field = type.GetField(name);
            if (field == null)
            {
                return false;
            }
            var attr = Attribute.GetCustomAttribute(field, typeof(CoreUserActionAttribute)) as CoreUserActionAttribute;
            return attr != null && attr.IsCoreUserAction;
        }
    }
}
