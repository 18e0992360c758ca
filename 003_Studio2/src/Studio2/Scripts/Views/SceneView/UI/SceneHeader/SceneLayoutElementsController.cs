/*
 * Moves this rect's top edge down by the global header height, or flush with the parent's top in
 * presentation mode. It follows the UI context flag. The layout is not touched until the first
 * change event, since Awake does not apply the current value.
 */
using UnityEngine;

namespace Studio2.Scripts.Views.SceneView.UI.SceneHeader
{
    public class SceneLayoutElementsController : MonoBehaviour
    {
        private const int GLOBAL_HEADER_HEIGHT = 54;

        private bool _isInPresentationMode;
        private RectTransform _transform;

        private void Awake()
        {
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged += IsInPresentationMode_onValueChanged;

            _transform = this.GetRectTransform();
        }

        private void OnDestroy()
        {
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged -= IsInPresentationMode_onValueChanged;
        }

        private void IsInPresentationMode_onValueChanged(object sender, bool isInPresentationMode)
        {
            _isInPresentationMode = isInPresentationMode;
            UpdateTopSpacing();
        }

        private void UpdateTopSpacing()
        {
            // Deferred to the main thread, so the handler works whichever thread raises the event.
            // The flag is read when the action runs, so the latest value wins.
            AsyncThread.RunOnMainThread(() =>
            {
                // offsetMax.y of 0 puts the top flush with the anchors. −54 leaves room for the
                // header, and x is kept as it is.
                if (_isInPresentationMode)
                    _transform.offsetMax = new Vector2(_transform.offsetMax.x, 0);
                else
                    _transform.offsetMax = new Vector2(_transform.offsetMax.x, -GLOBAL_HEADER_HEIGHT);
            });
        }
    }
}
