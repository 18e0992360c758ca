/*
 * Declares an empty Unity component with no fields or methods.
 */
using UnityEngine;

namespace Studio2.Scripts.SceneView.UI
{
    public class SelectedEntityHighlighter : MonoBehaviour { }
}
