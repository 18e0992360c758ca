/*
 * Drives the root drop zone of the clip list in the scene outliner. A caller sets the drop
 * callback and whether any entries are visible, then calls SetupDragAndDropReceiver to initialize
 * the receiver and subscribe its two events; TeardownDragAndDropReceiver later unsubscribes them.
 * While a valid drag hovers over an empty list, the layout group's top padding opens a small strip
 * so there is still somewhere to drop. Drops are forwarded to the callback with a null folder
 * argument.
 */
using Studio2.Scripts.Exceptions;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Studio2.Scripts.UI.MessageBox;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using EntityTypes.Enums;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutliner.Instancers
{
    public class SceneOutlinerRootClipLogic : MonoBehaviour
    {
        /// <summary>
        /// Top padding added to the layout group while a valid drag hovers over a list with no
        /// visible entries.
        /// </summary>
        private const int DROP_ZONE_MINIMUM_HEIGHT = 10;

        [SerializeField]
        private DragAndDropReceiverUI dragAndDropReceiver;
        [SerializeField]
        private VerticalLayoutGroup _verticalLayoutGroup;

        private Func<DragAndDropOperationEventArgs, UIClipFolder, Task> _dragAndDropReceivedCallback;

        /// <summary>
        /// Guards teardown so that unsubscribing is skipped when setup never ran.
        /// </summary>
        private bool _dragAndDropReceiverHasInitialized;
        private bool _hasVisibleEntries;

        public void SetHasVisibleEntries(bool hasVisibleEntries)
        {
            _hasVisibleEntries = hasVisibleEntries;
        }

        public void SetupDragAndDropReceiver()
        {
            // Fails fast if the serialized reference was not assigned, before any subscription
            // happens.
            if (dragAndDropReceiver == null) throw new NullReferenceException($"DragAndDropReceiver has not been set");

            dragAndDropReceiver.Initialize();
            dragAndDropReceiver.onReceiverIsValidUpdated += DragAndDropReceiver_onReceiverIsValidUpdated;
            dragAndDropReceiver.onDragAndDropOperationReceived += DragAndDropReceiver_onDragAndDropOperationReceived;

            _dragAndDropReceiverHasInitialized = true;
        }
        public void TeardownDragAndDropReceiver()
        {
            if (!_dragAndDropReceiverHasInitialized) return;

            dragAndDropReceiver.onReceiverIsValidUpdated -= DragAndDropReceiver_onReceiverIsValidUpdated;
            dragAndDropReceiver.onDragAndDropOperationReceived -= DragAndDropReceiver_onDragAndDropOperationReceived;
        }
        public void SetDragAndDropReceiverCallback(Func<DragAndDropOperationEventArgs, UIClipFolder, Task> dragAndDropReceivedCallback)
        {
            _dragAndDropReceivedCallback = dragAndDropReceivedCallback;
        }

        #region Drag and drop

        private void DragAndDropReceiver_onReceiverIsValidUpdated(object sender, bool isValidReceiver)
        {
            if (_verticalLayoutGroup != null)
            {
                // Example: a valid receiver with no visible entries gives 10. A valid receiver
                // over a list that has entries, or any invalid state, gives 0, which collapses the
                // strip again.
                _verticalLayoutGroup.padding.top = isValidReceiver && !_hasVisibleEntries ? DROP_ZONE_MINIMUM_HEIGHT : 0;
            }
        }

        /// <summary>
        /// Declared async void because it is an event handler; exceptions from the awaited callback
        /// are caught below, so none escape it. The callback must be set before a drop arrives;
        /// otherwise the invocation fails inside the try and is reported as a generic drag-and-drop
        /// failure.
        /// </summary>
        private async void DragAndDropReceiver_onDragAndDropOperationReceived(object sender, DragAndDropOperationEventArgs e)
        {
            try
            {
                // A null folder is passed because this zone is not tied to any folder.
                await _dragAndDropReceivedCallback(e, null);
            }
            catch (ErrorCodeException ex)
            {
                ErrorPopupPanel.ShowMessage(ex, transform);
            }
            catch (Exception ex)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DRAG_AND_DROP_FAILED, ex, transform);
            }
        }

        #endregion
    }
}
