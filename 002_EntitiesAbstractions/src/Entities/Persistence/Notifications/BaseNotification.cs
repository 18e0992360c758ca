/*
 * Immutable notification record: the constructor sets every member, and Time stamps the moment of
 * creation in local time.
 */
using System;

namespace Entities.Persistence.Notifications {
    public class BaseNotification : INotification {
        public string Message { get; }
        public NotificationType Type { get; }
        public string ButtonText { get; }
        public Action ButtonAction { get; }
        public bool IsPersistent { get; }
        /// <summary>
        /// The initializer runs during construction, so Time marks when the notification was made,
        /// not when a notifier shows it.
        /// </summary>
        public DateTime Time { get; } = DateTime.Now;

        public BaseNotification(string message, NotificationType type = NotificationType.Default, string buttonText = null,
            Action buttonAction = null, bool isPersistent = false) {
            Message = message;
            Type = type;
            ButtonText = buttonText;
            ButtonAction = buttonAction;
            IsPersistent = isPersistent;
        }

        /// <summary>
        /// Gives text such as "[Error] Save failed", used for logs and debugging.
        /// </summary>
        public override string ToString() => $"[{Type}] {Message}";
    }
}
