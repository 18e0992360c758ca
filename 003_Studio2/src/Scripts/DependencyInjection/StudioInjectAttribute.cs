/*
 * Marks a consumer's field or property with the StudioInjectionKey to fill it from the
 * environment; the key is set only through the constructor.
 */
using UnityEngine;

namespace Studio2.Scripts.DependencyInjection
{
    //These target the @class fields
    public class StudioInjectAttribute : PropertyAttribute, IInjectAttribute
    {
        /// <summary>
        /// Private, so code outside the attribute reads the key only as the boxed KeyObject.
        /// </summary>
        private StudioInjectionKey Key { get; set; }
        public object KeyObject => Key;

        public StudioInjectAttribute(StudioInjectionKey key)
        {
            Key = key;
        }
    }
}
