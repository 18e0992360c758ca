/*
 * Instancer for entity selector popup entries. It forwards each entry's selection as its own
 * onSelectedEntity event, with itself as the sender.
 */
using Entities;
using Studio2.Scripts.Models;
using System;

namespace Studio2.Scripts.Views.EntitySelectorView.UI
{
    public class PopUpSelectorManager : EntryGenericInstancer<EntitySelectorPopupEntry>
    {
        public event EventHandler<Entity> onSelectedEntity;

        public void CreateEntriesManually()
        {
            CreateEntries();
        }

        protected override void OnEntryToBeCreated(EntitySelectorPopupEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            // Subscribes on creation and unsubscribes on destruction, so destroyed entries do not
            // keep forwarding to this manager.
            entry.onSelectEntryValue += Entry_onSelectEntryValue;
        }
        protected override void OnEntryToBeDestroyed(EntitySelectorPopupEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onSelectEntryValue -= Entry_onSelectEntryValue;
        }

        private void Entry_onSelectEntryValue(object sender, Entity e)
        {
            onSelectedEntity?.Invoke(this, e);
        }
    }
}
