namespace Entities.Persistence.Notifications {
    /// <summary>What shows notifications to the user; the program sets one on <see cref="NotificationSystem.notifier"/>.</summary>
    public interface INotifier {
        void Show(INotification notification);
        void Remove(INotification notification);
    }
}
