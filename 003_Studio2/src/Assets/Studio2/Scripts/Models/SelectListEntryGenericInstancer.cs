/*
 * Adds selection to a generic entry instancer. Each created entry starts deselected, and its own
 * select event is wired to SelectItem, which updates the selected flags and then raises
 * onEntrySelected. In single mode, choosing one entry deselects every other; in multiselect mode,
 * a selection toggles only that entry. SelectItemWithoutRaise runs the OnEntrySelected hook
 * without notifying listeners, and destroying a selected entry raises onEntrySelected with null.
 */
using System;
using System.Linq;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Serilog;
using UnityEngine;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.Models
{
    public class SelectListEntryGenericInstancer<T> : EntryGenericInstancer<T>
        where T : class, IEntrySelectable
    {
        [SerializeField] protected bool isMultiselectList = false;
        public event EventHandler<T> onEntrySelected;
        private System.Type type => typeof(T);
        private ILogger _logger;

        /// <summary>
        /// The logger is created here, after base.Awake, and Start and the selection methods log
        /// through it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<T>().WithUnityContext(this);
        }

        protected virtual void Start()
        {
            if (!typeof(IEntrySelectable).IsAssignableFrom(type))
            {
                _logger.Error($"Selected type T:{type} does not inheric {nameof(IEntrySelectable)}.", transform);
                return;
            }

            if (!typeof(IEntrySelectable).IsAssignableFrom(prefab.GetType()))
            {
                _logger.Error($"Selected prefab:{prefab.GetType()} does not inheric {nameof(IEntrySelectable)}.", transform);
                return;
            }
        }

        protected override void OnEntryToBeCreated(T entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.SetSelected(false);
            entry.onSelectEntryObject += Entry_OnSelectEntry;
        }

        protected override void OnEntryToBeDestroyed(T entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onSelectEntryObject -= Entry_OnSelectEntry;
            // Listeners receive null here when a selected entry goes away; the entry's own
            // selected flag is not changed.
            if (entry.isSelected) onEntrySelected?.Invoke(this, null);
        }

        public void DeselectAll()
        {
            foreach (T entry in entries)
                entry.SetSelected(false);
        }

        public T GetSelectedItem()
        {
            // In multiselect mode this logs an error but still returns the first selected entry in
            // list order, or null if none is selected.
            if (isMultiselectList)
                _logger.Error(GetType().ToString().Split('.').Last() + " is in Multiselect mode but single device selection requested", transform);
            foreach (T e in entries)
                if (e.isSelected) return e;

            return null;
        }

        public System.Collections.Generic.List<T> GetSelectedItems()
        {
            // In single mode the first selected entry is returned on its own; when none is
            // selected, the general loop below returns an empty list.
            if (!isMultiselectList)
                foreach (T e in entries)
                    if (e.isSelected)
                        return new System.Collections.Generic.List<T> {e};

            var items = new System.Collections.Generic.List<T>();
            foreach (T e in entries)
                if (e.isSelected)
                    items.Add(e);

            return items;
        }

        public void SelectItem(T entry)
        {
            SelectItemWithoutRaise(entry);
            RaiseOnEntrySelected(entry);
        }

        public void SelectItemWithoutRaise(T entry)
        {
            if (!entries.Contains(entry))
            {
                _logger.Error("Trying to select entry:" + entry?.displayName + " that doesn't exist in dropdown", transform);
                return;
            }

            if (!isMultiselectList)
            {
                // Each entry's flag becomes whether it is this entry, so selecting the entry that
                // is already selected keeps it selected.
                foreach (T e in entries)
                    e.SetSelected(e == entry);
            }
            else
                entry.SetSelected(!entry.isSelected);

            // In multiselect mode the hook, and in SelectItem the event, also follow a toggle that
            // has just deselected the entry.
            OnEntrySelected(entry);
        }

        protected virtual void OnEntrySelected(T entry)
        {
        }

        protected void RaiseOnEntrySelected(T entry) => onEntrySelected?.Invoke(this, entry);

        /// <summary>
        /// The entry raising its select event arrives as the sender; a sender that is not a T
        /// becomes null through the as cast.
        /// </summary>
        private void Entry_OnSelectEntry(object sender, object e) => SelectItem(sender as T);
    }
}
