/*
 * Entry point for user notifications. Log builds a BaseNotification and hands it to Show. Show
 * logs it at a level matching its type, adds it to the active list, and forwards it to the
 * notifier if one is set. RemoveNotification undoes the last two steps.
 */
using System;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;

namespace Entities.Persistence.Notifications {
    /// <summary>Notifications for the user: logged, kept while active, and handed to the program's notifier.</summary>
    public static class NotificationSystem {
        private static readonly Serilog.ILogger s_logger = Logger.GetLogger().ForContext(typeof(NotificationSystem));

        /// <summary>
        /// May be null: notifications are then still logged and listed, but a notifier set later is
        /// not told about earlier ones.
        /// </summary>
        public static INotifier notifier { get; set; }

        /// <summary>The notifications shown and not removed yet.</summary>
        public static EventList<INotification> notifications { get; } = new EventList<INotification>();

        public static INotification Log(string message, NotificationType type = NotificationType.Default, string buttonText = null,
            Action buttonAction = null, bool isPersistent = false) {
            var notification = new BaseNotification(message, type, buttonText, buttonAction, isPersistent);
            Show(notification);
            return notification;
        }

        public static void Show(INotification notification) {
            switch (notification.Type) {
                case NotificationType.Error:
                    s_logger.Error("Notification: {Message}", notification.Message);
                    break;
                case NotificationType.Warning:
                    s_logger.Warning("Notification: {Message}", notification.Message);
                    break;
                // Default, Success and any other value log as Information.
                default:
                    s_logger.Information("Notification: {Message}", notification.Message);
                    break;
            }
            // The list gets the notification before the notifier does, so list listeners react
            // first.
            notifications.Add(notification);
            notifier?.Show(notification);
        }

        public static void RemoveNotification(INotification notification) {
            // The notifier is told only when the list held the notification, so removing it twice,
            // or removing one never shown, does nothing.
            if (notification == null || !notifications.Remove(notification))
                return;
            notifier?.Remove(notification);
        }
    }
}
