/*
 * Persistent notification kinds, numbered zero to four by declaration order.
 */
namespace Studio2.Scripts.Views.Notifications
{
    public enum PersistentNotifications
    {
        ONGOING_DRIVER_RECORDING,
        BAD_EMF_RESIDUAL_STATE,
        DEVICE_WIFI_SETUP,
        PLAYER_PREFS_RESET,
        PLAN_EXPIRING_SOON,
    }
}
