using System.Collections.Generic;
using Entities.Persistence.Notifications;
using UnityEngine;

namespace Studio2.Scripts.Views.Notifications
{
    /// <summary>The program's notifier: shows each notification on the main thread (on the console, where the
    /// notification panel would show it) and keeps the shown ones until they are removed.</summary>
    public class StudioNotificationManager : INotifier
    {
        private readonly List<INotification> _shown = new List<INotification>();

        public IReadOnlyList<INotification> shown => _shown;

        public void Show(INotification notification)
        {
            // Show and Remove may be called from any thread. _shown is only touched on the main
            // thread, so it takes no lock.
            AsyncThread.RunOnMainThread(() =>
            {
                _shown.Add(notification);
                // The button text is appended when present, e.g. "Notification: Saved [Undo]".
                string text = string.IsNullOrEmpty(notification.ButtonText)
                    ? $"Notification: {notification.Message}"
                    : $"Notification: {notification.Message} [{notification.ButtonText}]";
                switch (notification.Type)
                {
                    case NotificationType.Error: Debug.LogError(text); break;
                    case NotificationType.Warning: Debug.LogWarning(text); break;
                    default: Debug.Log(text); break;
                }
            });
        }

        public void Remove(INotification notification)
        {
            // Removing a notification that is not in the list changes nothing.
            AsyncThread.RunOnMainThread(() => _shown.Remove(notification));
        }
    }
}
