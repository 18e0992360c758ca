using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.CommandView
{
    /// <summary>
    /// The list of Sony Golem (mocopi) listen ports in the Studio settings: shows the ports and turns the user's
    /// add, edit and remove into update requests; the settings presenter applies them and sends the list back.
    /// </summary>
    public class SonyGolemPortsManager : SerializedPropertyBase
    {
        public event EventHandler<GolemPortUpdatedArgs> onEntryUpdate;

        private readonly List<int> _ports = new();

        public IReadOnlyList<int> Ports => _ports;
        public bool CanRemovePort => _ports.Count > 1;

        public void SetGolemPorts(List<int> ports)
        {
            _ports.Clear();
            _ports.AddRange(ports);
            RaiseOnValueChanged();
        }

        public void AddPort() => onEntryUpdate?.Invoke(this, new GolemPortUpdatedArgs(UpdateType.Create));

        /// <summary>The port typed into the entry at index; text that is no number puts the old value back.</summary>
        public void SetPort(int index, string value)
        {
            if (!int.TryParse(value, out var port) || port == _ports[index])
            {
                RaiseOnValueChanged();
                return;
            }
            onEntryUpdate?.Invoke(this, new GolemPortUpdatedArgs(UpdateType.Update, _ports[index], port));
        }

        public void RemovePort(int index)
        {
            if (!CanRemovePort) return;
            onEntryUpdate?.Invoke(this, new GolemPortUpdatedArgs(UpdateType.Delete, _ports[index]));
        }
    }
}
