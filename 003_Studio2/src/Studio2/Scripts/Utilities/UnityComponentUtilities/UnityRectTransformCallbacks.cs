using System;
using UnityEngine;

namespace Studio2.Scripts.Utilities.UnityComponentUtilities
{
    /// <summary>Raises an event when its RectTransform's size changes, for owners that are not on that object.</summary>
    public class UnityRectTransformCallbacks : MonoBehaviour
    {
        public event EventHandler onRectTransformDimensionsChanged;

        /// <summary>
        /// Unity calls this by name on the object whose RectTransform changed; the event passes it
        /// to listeners elsewhere.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            onRectTransformDimensionsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
