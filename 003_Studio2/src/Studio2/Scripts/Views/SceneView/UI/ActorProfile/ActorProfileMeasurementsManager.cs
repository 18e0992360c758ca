/*
 * Splits the user-configurable profile dimensions into required and optional lists in Awake and
 * gives each list to its own instancer. Both instancers' value events are relayed as one
 * onMeasurementValueChange, and the sender is the instancer that raised it. Initialize must be
 * called before RefreshMeasurementsInputValues, since the entries read the dimension source it
 * supplies. The validity queries check different sets: filled-ness covers required entries only,
 * while incompleteness and selection cover both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Entities.Helper;
using Entities.Abstractions.Generics;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
    public class ActorProfileMeasurementsManager : MonoBehaviour
    {
        [SerializeField] ActorProfileMeasurementsInstancer _requiredMeasurementsInstancer;
        [SerializeField] ActorProfileMeasurementsInstancer _optionalMeasurementsInstancer;

        /// <summary>
        /// Filled once in Awake from the helper's dimension list, then used as the instancers' data
        /// sources.
        /// </summary>
        readonly EventList<ActorProfileMeasurement> _requiredMeasurements = new EventList<ActorProfileMeasurement>();
        readonly EventList<ActorProfileMeasurement> _optionalMeasurements = new EventList<ActorProfileMeasurement>();

        public event EventHandler<ActorMeasurementValueChangedArgs> onMeasurementValueChange;
        public event EventHandler onMeasurementRevertToDefault;

        /// <summary>
        /// Counts the optional measurement data items, not the created entries.
        /// </summary>
        public int OptionalMeasurementsCount => _optionalMeasurements.Count;

        private void Awake()
        {
            var allDimensions = ActorProfileHelper.s_UserConfigurableProfileDimensions;

            foreach (var config in allDimensions)
            {
                if (config.IsRequired)
                {
                    _requiredMeasurements.Add(config);
                }
                else
                {
                    _optionalMeasurements.Add(config);
                }
            }

            // Data sources are assigned only after both lists are fully built.
            _requiredMeasurementsInstancer.SetDataSource(_requiredMeasurements);
            _optionalMeasurementsInstancer.SetDataSource(_optionalMeasurements);

            // One handler serves both instancers, so listeners can tell required from optional
            // only by comparing the sender.
            _requiredMeasurementsInstancer.onMeasurementValueChanged += onMeasurementValueChanged;
            _optionalMeasurementsInstancer.onMeasurementValueChanged += onMeasurementValueChanged;
        }

        private void OnDestroy()
        {
            _requiredMeasurementsInstancer.onMeasurementValueChanged -= onMeasurementValueChanged;
            _optionalMeasurementsInstancer.onMeasurementValueChanged -= onMeasurementValueChanged;
        }

        void onMeasurementValueChanged(object sender, ActorMeasurementValueChangedArgs args)
        {
            onMeasurementValueChange?.Invoke(sender, args);
        }

        /// <summary>
        /// Passes the same dimension source to every entry in both groups.
        /// </summary>
        public void Initialize(IHaveActorDimensions actorDimensions)
        {
            _requiredMeasurementsInstancer.Initialize(actorDimensions);
            _optionalMeasurementsInstancer.Initialize(actorDimensions);
        }

        public void RefreshMeasurementsInputValues()
        {
            _requiredMeasurementsInstancer.UpdateValues();
            _optionalMeasurementsInstancer.UpdateValues();
        }

        public bool IsAnyFieldSelected()
        {
            return _requiredMeasurementsInstancer.AnyFieldSelected() || _optionalMeasurementsInstancer.AnyFieldSelected();
        }

        public List<ActorProfileMeasurementInput> GetAllMeasurementValues()
        {
            List<ActorProfileMeasurementInput> list = new List<ActorProfileMeasurementInput>();
            // Required entries come first, then optional ones, each in its instancer's order.
            list.AddRange(_requiredMeasurementsInstancer.GetEntries());
            list.AddRange(_optionalMeasurementsInstancer.GetEntries());
            return list;
        }

        public bool RequiredFieldsFilled()
        {
            // Only required entries are checked, so empty optional fields still count as filled.
            return !_requiredMeasurementsInstancer.HasEmptyFields();
        }

        public bool HasIncompleteFields()
        {
            return _requiredMeasurementsInstancer.HasIncompleteFields() || _optionalMeasurementsInstancer.HasIncompleteFields();
        }

        /// <summary>
        /// This only raises the event with null args; no entry is reset here.
        /// </summary>
        public void RestoreDefaultValues()
        {
            onMeasurementRevertToDefault?.Invoke(this, null);
        }
    }
}
