/*
 * Presenter contract for studio settings keyed by StudioSettingsEnum. RequestSettingUpdate is
 * overloaded for string, int and float, so the argument's static type picks the overload. An int
 * argument binds to the int version rather than the float one. The remaining helpers reset
 * settings and check or suggest ports.
 */
using Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters
{
    public interface IStudioSettingsPresenter : IPresenter<IStudioSettingsPresenter, IStudioSettingsView>
    {
        void RequestRefreshAllSettings();
        void RequestSettingUpdate(StudioSettingsEnum setting, string newValue);
        void RequestSettingToggle(StudioSettingsEnum setting);

        void RequestSettingUpdate(StudioSettingsEnum setting, int newValue);

        void RequestSettingUpdate(StudioSettingsEnum setting, float newValue);

        void RequestGolemPortsUpdate(GolemPortUpdatedArgs updateArgs);

        void RequestResetSettings();
        int GetNextAvailablePortValue(int port);
        bool AreSettingsDefault();
        bool IsPortAllowed(int port);
    }
}
