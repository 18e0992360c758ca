/*
 * Severity of a notification; the upper-case and long names are aliases sharing the four values 0
 * to 3.
 */
namespace Entities.Persistence.Notifications {
    public enum NotificationType {
        Default = 0,
        INFO = Default,
        Information = Default,
        Success = 1,
        Warning = 2,
        WARNING = Warning,
        Error = 3,
        ERROR = Error
    }
}
