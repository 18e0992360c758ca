/*
 * Full Coil Pro diagnostics entry for one coil. Besides the glove list kept by the base class, it
 * keeps the list of actors attached to the coil and drives a paired-actor instancer bound to that
 * list. Refreshes from the base, whether per frame or driven by time updates, also refresh every
 * actor row.
 */
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class CoilProDiagnosticsEntry : CoilProDiagnosticsEntryBase
    {
        #region Editor Variables

        [SerializeField] private CoilProDiagnosticsPairedActorsInstancer _pairedActorsInstancer;

        #endregion

        #region Variables

        private readonly EventList<NewtonComponent> _connectedActors = new EventList<NewtonComponent>();

        #endregion

        #region Base Methods

        protected override void Awake()
        {
            base.Awake();
            _logger = _logger.ForContext<CoilProDiagnosticsEntry>().WithUnityContext(this);
            // The instancer is bound once to this list instance, so the list is cleared and
            // refilled rather than replaced.
            _pairedActorsInstancer.SetDataSource(_connectedActors);
        }

        #endregion

        #region Methods

        public void SetCoilAndInitialize(CoilProComponent coilProComponent)
        {
            // Initialize runs first because it stores _coilProComponent, which
            // GetConnectedSmartgloves here reads through its entity world. The actor list is then
            // rebuilt from scratch.
            Initialize(coilProComponent);
            _connectedActors.Clear();
            _connectedActors.AddRange(CoilProHelper.GetCoilProAttachedActors(coilProComponent, false));
            RaiseOnValueChanged();
        }

        protected override System.Collections.Generic.List<SmartglovesComponent> GetConnectedSmartgloves()
        {
            return CoilProHelper.GetCoilConnectedSmartgloves(_coilProComponent.entity.world, null, false, true, false,
                true);
        }

        protected override void UpdateUIValues()
        {
            base.UpdateUIValues();
            _pairedActorsInstancer.UpdateAllEntriesCoilData();
        }

        public override void ResetDiagnosticData()
        {
            base.ResetDiagnosticData();
            _connectedActors.Clear();
            RaiseOnValueChanged();
        }

        #endregion
    }
}
