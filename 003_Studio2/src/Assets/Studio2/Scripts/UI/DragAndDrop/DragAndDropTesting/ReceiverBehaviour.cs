/*
 * Test component that initializes a receiver on Start and records what is dropped onto it. ENTITY
 * operations store the entity's name and guid, left- or right-hand device operations store the
 * glove action's, and other types are ignored. Each stored value raises onValueChanged, so a view
 * bound through ISerializedProperty can refresh.
 */
using Entities;
using Entities.Animation.Actions.LiveActions;
using System;
using UnityEngine;

namespace Assets.Studio2.Scripts.UI.DragAndDrop.DragAndDropTesting
{
    public class ReceiverBehaviour : MonoBehaviour, ISerializedProperty
    {
        public string EntityName { get; private set; }
        public string EntityGuid { get; private set; }

        public string GloveName { get; private set; }
        public string GloveGuid { get; private set; }

        [SerializeField] private DragAndDropReceiverBase receiver = default;
        GameObject ISerializedProperty.gameObject => gameObject;
        public event EventHandler onValueChanged;

        private void Start()
        {
            // Initialize registers the receiver with the manager, which must happen before any
            // drag can mark it valid.
            receiver.Initialize();
            receiver.onDragAndDropOperationReceived += Receiver_onDragAndDropOperationReceived;
        }

        private void OnDestroy()
        {
            receiver.onDragAndDropOperationReceived -= Receiver_onDragAndDropOperationReceived;
        }

        private void Receiver_onDragAndDropOperationReceived(object sender, DragAndDropOperationEventArgs e)
        {
            // The payload is read by operation type, so the sender must have the entity or glove
            // action set for the types it declares.
            if(e.operationType == DragAndDropObjectType.ENTITY)
            {
                HandleEntity(e.sender.EntityObjectToSend);
            }
            else if(e.operationType == DragAndDropObjectType.INPUT_DEVICE_HAND_LEFT || e.operationType == DragAndDropObjectType.INPUT_DEVICE_HAND_RIGHT)
            {
                HandleGlove(e.sender.SmartgloveLiveActionToSend);
            }
        }

        private void HandleEntity(Entity entity)
        {
            // Stored as strings and kept until the next drop of the same kind replaces them.
            EntityName = entity.name;
            EntityGuid = entity.guid.ToString();
            RaiseOnValueChanged();
        }

        private void HandleGlove(SmartgloveLiveAction glove)
        {
            GloveName = glove.name;
            GloveGuid = glove.guid.ToString();
            RaiseOnValueChanged();
        }

        private void RaiseOnValueChanged()
        {
            onValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
