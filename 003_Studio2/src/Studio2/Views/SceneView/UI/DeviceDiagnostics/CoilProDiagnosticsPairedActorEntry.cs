/*
 * List row for one actor paired with a Coil Pro. When the row starts, it collects the gloves
 * connected for that actor and binds them to a nested device instancer. The owning actors
 * instancer calls UpdateUIValues to refresh those device rows.
 */
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using Studio2.Scripts.Models;
using StudioRuntimes.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class CoilProDiagnosticsPairedActorEntry : SelectedListDataViewEntryWithProperty<NewtonComponent>
    {
        #region Editor Variables

        [SerializeField] private CoilProDiagnosticsPairedDevicesInstancer _pairedDevicesInstancer;

        #endregion

        #region Variables

        private readonly EventList<SmartglovesComponent> _connectedInputDevices =
            new EventList<SmartglovesComponent>();

        #endregion

        #region Base Methods

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            // The list is cleared and refilled rather than replaced, so a restarted row holds only
            // the current actor's gloves.
            _connectedInputDevices.Clear();
            _connectedInputDevices.AddRange(
                CoilProHelper.GetCoilConnectedSmartgloves(value.entity.world, value, false, false, false, false));
            _pairedDevicesInstancer.SetDataSource(_connectedInputDevices);
            RaiseOnValueChanged();
        }

        #endregion

        #region Methods

        public void UpdateUIValues()
        {
            // Only the nested device rows refresh here; this row raises no change of its own.
            _pairedDevicesInstancer.UpdateAllEntriesCoilData();
        }

        #endregion

        #region UI Properties

        public override string displayName => value.entity.name;

        public Sprite EntityIcon => StudioIconManager.Config.SceneEntryTypes[SceneElementType.Actor];

        #endregion
    }
}
