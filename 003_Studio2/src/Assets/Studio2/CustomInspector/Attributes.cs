/*
 * Declares two empty attributes; ReadOnlyAttribute derives from Unity's PropertyAttribute.
 */
namespace Studio2.CustomInspector
{
    using UnityEngine;

    public class ButtonAttribute : System.Attribute
    {
    }

    public class ReadOnlyAttribute : PropertyAttribute { }
}
