/*
 * Creates one measurement input per data item and funnels every entry's value event into a single
 * event, re-raised with the instancer as sender. An entry is subscribed when it is created and
 * unsubscribed before it is destroyed. Initialize and UpdateValues fan out to the current entries,
 * and the queries report whether any entry is selected, empty or incomplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Entities.Helper;

using Studio2.Scripts.Models;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
    public class ActorProfileMeasurementsInstancer : EntryGenericInstancer<ActorProfileMeasurementInput>
    {
        public event EventHandler<ActorMeasurementValueChangedArgs> onMeasurementValueChanged;

        protected override void OnEntryToBeCreated(ActorProfileMeasurementInput entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.onMeasurementValueChanged += Entry_onMeasurementValueChanged;
        }

        protected override void OnEntryToBeDestroyed(ActorProfileMeasurementInput entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onMeasurementValueChanged -= Entry_onMeasurementValueChanged;
        }

        void Entry_onMeasurementValueChanged(object sender, ActorMeasurementValueChangedArgs args)
        {
            // The sender becomes this instancer. The args pass through unchanged, including null.
            onMeasurementValueChanged?.Invoke(this, args);
        }

        public void Initialize(IHaveActorDimensions actorDimensions)
        {
            foreach (var entry in entries)
            {
                entry.Initialize(actorDimensions);
            }
        }

        public void UpdateValues()
        {
            foreach (var entry in entries)
            {
                entry.UpdateValues();
            }
        }

        /// <summary>
        /// With no entries, each of these Any checks returns false.
        /// </summary>
        public bool AnyFieldSelected() => entries.Any(x => x.IsSelected());
        public bool HasEmptyFields() => entries.Any(x => x.IsEmpty());
        public bool HasIncompleteFields() => entries.Any(x => x.IsIncomplete());
        /// <summary>
        /// Returns a new list each time, so callers cannot change the instancer's own collection.
        /// </summary>
        public List<ActorProfileMeasurementInput> GetEntries() => entries.ToList();
    }
}
