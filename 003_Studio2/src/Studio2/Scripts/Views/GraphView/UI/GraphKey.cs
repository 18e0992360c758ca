using Entities.Animation.AnimXCurves;
using EntityTypes;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

namespace Studio2.Scripts.Views.GraphView.UI
{
    /// <summary>
    /// Plain holder for one animation key's KeyInfo, with no behaviour of its own.
    /// </summary>
    public class GraphKey
    {
        // The attirbutes of a GraphKey (which represents an animation key)
        public KeyInfo keyInfo;
    }
}
