/*
 * Creates connection entries, stamps each with the manager's custom-item flag, and forwards their
 * delete requests as its own event. The flag is read when an entry is created, so set it first;
 * entries that already exist keep their value.
 */
using System;
using Studio2.Scripts.Models;

namespace Assets.Studio2.Scripts.Views.UI.LiveStreamingView
{
    public class LiveStreamingConnectionsManager : EntryGenericInstancer<LiveStreamingConnectionEntry>
    {
        public event EventHandler<LiveStreamingConnectionItem> onDeleteEntry;
        private bool _isCustomItem;

        protected override void OnEntryToBeCreated(LiveStreamingConnectionEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.SetIsCustomItem(_isCustomItem);
            entry.onDeleteEntry += Entry_onDeleteEntry;
        }

        protected override void OnEntryToBeDestroyed(LiveStreamingConnectionEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onDeleteEntry -= Entry_onDeleteEntry;
        }

        /// <summary>
        /// Re-raises with this manager as the sender, so subscribers need only this one event.
        /// </summary>
        private void Entry_onDeleteEntry(object sender, LiveStreamingConnectionItem e)
        {
            onDeleteEntry?.Invoke(this, e);
        }

        public void SetIsCustomItem(bool value)
        {
            _isCustomItem = value;
        }
    }
}
