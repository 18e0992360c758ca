using System;

namespace Entities.Persistence.Notifications {
    /// <summary>A message shown to the user, optionally with one button; a persistent one stays until removed.</summary>
    public interface INotification {
        string Message { get; }
        NotificationType Type { get; }
        string ButtonText { get; }
        Action ButtonAction { get; }
        bool IsPersistent { get; }
        DateTime Time { get; }
    }
}
