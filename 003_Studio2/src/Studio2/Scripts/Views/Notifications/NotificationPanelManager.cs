/*
 * Keeps at most one persistent notification per key in a static dictionary and shows a
 * notification only when its key is free, until it is removed by that key. The enum overloads use
 * the enum member's name, so an enum key and the same name passed as a string share one slot.
 */
using System.Collections.Generic;
using Entities.Persistence.Notifications;

namespace Studio2.Scripts.Views.Notifications
{
    /// <summary>Persistent notifications under a key: shown once until removed by that key.</summary>
    public static class NotificationPanelManager
    {
        private static readonly Dictionary<string, INotification> s_persistentNotifications = new Dictionary<string, INotification>();

        public static bool TryShowPersistentNotification(PersistentNotifications key, INotification notification) =>
            TryShowPersistentNotification(key.ToString(), notification);

        public static bool TryShowPersistentNotification(string key, INotification notification)
        {
            lock (s_persistentNotifications)
            {
                // On a duplicate key the new notification is neither stored nor shown.
                if (s_persistentNotifications.ContainsKey(key)) return false;
                s_persistentNotifications[key] = notification;
            }
            // Shown after the lock is released, so the lock covers only the dictionary.
            NotificationSystem.Show(notification);
            return true;
        }

        public static bool TryRemovePersistentNotification(PersistentNotifications key) =>
            TryRemovePersistentNotification(key.ToString());

        public static bool TryRemovePersistentNotification(string key)
        {
            INotification notification;
            lock (s_persistentNotifications)
            {
                // Takes the stored notification out in the same step as the key, so only the first
                // of two concurrent removals gets it.
                if (!s_persistentNotifications.Remove(key, out notification)) return false;
            }
            NotificationSystem.RemoveNotification(notification);
            return true;
        }
    }
}
