/*
 * Diagnostics entry shown inline for one selection: a chosen actor, a chosen live action, or a
 * coil entity with a pair of playback hand entities. Each setter stores its selection before
 * calling the base Initialize. Initialize calls GetConnectedSmartgloves, which reads those fields
 * to decide which gloves to list. ResetDiagnosticData clears every selection so the next setter
 * starts from nothing.
 */
using System;
using System.Collections.Generic;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class CoilProDiagnosticsInlineEntry : CoilProDiagnosticsEntryBase
    {
        #region Variables

        private NewtonComponent _selectedNewton;
        private BaseLiveAction _selectedLiveAction;

        #endregion

        #region Methods

        public void SetActorAndInitialize(NewtonComponent newtonComponent, CoilProComponent coilProComponent)
        {
            _selectedNewton = newtonComponent;
            Initialize(coilProComponent);
        }

        /// <summary>
        /// Setting a live action does not clear an earlier actor selection, and
        /// GetConnectedSmartgloves checks the actor first, so call ResetDiagnosticData between
        /// selections of different kinds.
        /// </summary>
        public void SetLiveActionAndInitialize(BaseLiveAction liveAction, CoilProComponent coilProComponent)
        {
            _selectedLiveAction = liveAction;
            Initialize(coilProComponent);
        }


        public void SetPlaybackEntityAndInitialize(Entities.Entity coilEntity, Entities.Entity leftHandEntity,
            Entities.Entity rightHandEntity)
        {
            // The coil component is checked before the hand fields are touched. A missing
            // component throws MissingComponentException and leaves the previous hand entities in
            // place, and a null hand throws ArgumentNullException.
            if (!coilEntity.TryGetComponent(out CoilProComponent coilProComponent))
                throw new MissingComponentException(
                    $"No {typeof(CoilProComponent)} found in {coilEntity.name}");

            LeftHandPlaybackEntity = leftHandEntity ?? throw new ArgumentNullException(nameof(leftHandEntity));
            RightHandPlaybackEntity = rightHandEntity ?? throw new ArgumentNullException(nameof(rightHandEntity));
            Initialize(coilProComponent);
        }

        public override void ResetDiagnosticData()
        {
            base.ResetDiagnosticData();
            _selectedNewton = null;
            _selectedLiveAction = null;
            LeftHandPlaybackEntity = null;
            RightHandPlaybackEntity = null;
        }

        protected override List<SmartglovesComponent> GetConnectedSmartgloves()
        {
            var connectedSmartgloves = new List<SmartglovesComponent>();

            // Sources are tried in a fixed order: playback hands first, then the actor, then the
            // live action. The first match returns, and with nothing set the list comes back
            // empty.
            if (HasPlaybackEntities)
            {
                connectedSmartgloves.Add(LeftHandPlaybackEntity.GetComponent<SmartglovesComponent>());
                connectedSmartgloves.Add(RightHandPlaybackEntity.GetComponent<SmartglovesComponent>());
                return connectedSmartgloves;
            }

            if (_selectedNewton != null)
            {
                connectedSmartgloves.AddRange(
                    CoilProHelper.GetCoilConnectedSmartgloves(_selectedNewton.entity.world, _selectedNewton, false,
                        false, false, false));
                return connectedSmartgloves;
            }

            if (_selectedLiveAction != null)
            {
                var portableCoilComponent = _selectedLiveAction.GetLiveInputComponent<SmartglovesComponent>();
                // A live action contributes at most one glove, and only when that glove reports an
                // assigned Coil Pro.
                if (portableCoilComponent.TryGetAssignedCoilPro(out var coilProComponent))
                    connectedSmartgloves.Add(portableCoilComponent);
            }

            return connectedSmartgloves;
        }

        #endregion
    }
}
