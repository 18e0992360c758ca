/*
 * Tracks selection over generic entries. Each created entry starts deselected, and its select
 * event feeds SelectEntryInternal, which updates flags, runs the OnEntrySelected hook and raises
 * onEntrySelected, in that order. Single mode leaves only the chosen entry selected, while
 * multiselect toggles the chosen entry. Apart from DeselectAll, selection changes only through
 * entry events or subclasses calling SelectEntryInternal, and destroying a selected entry raises
 * onEntrySelected with null.
 */
using System;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Serilog;
using Studio2.Scripts.FilteredEventLists;
using UnityEngine;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.Models
{
    public class SelectListFilteredGenericInstancer<T, K> : EntryGenericInstancer<T>
        where T : class, IEntrySelectable
        where K : FilteredEventListRuleObject
    {
    	[SerializeField] private bool isMultiselectList = false;
        public event EventHandler<T> onEntrySelected;
        private System.Type type => typeof(T);
        private ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<T>().WithUnityContext(this);
        }

        protected void Start()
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
            // A selected entry being destroyed reports null to listeners; its selected flag is not
            // cleared here.
            if (entry.isSelected) onEntrySelected?.Invoke(this, null);
        }

        public void DeselectAll()
        {
            foreach (T entry in entries)
                entry.SetSelected(false);
        }

        public T GetSelectedItem()
        {
            // Multiselect mode logs an error here, yet the first selected entry in list order, or
            // null, is still returned.
            if (isMultiselectList)
                _logger.Error(GetType().Name + " is in Multiselect mode but single device selection requested", transform);
            
            foreach (T e in entries)
                if (e.isSelected) return e;

            return null;
        }

        public System.Collections.Generic.List<T> GetSelectedItems()
        {
            // Single mode returns only the first selected entry; with none selected, the general
            // loop runs and returns an empty list.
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

        protected virtual void SelectEntryInternal(T selectedEntry)
        {
            // The entry is not checked against entries; in single mode every flag becomes whether
            // it is this entry, so re-selecting it keeps it selected.
            if (!isMultiselectList)
            {
                foreach (T e in entries)
                    e.SetSelected(e == selectedEntry);
            }
            else
                selectedEntry.SetSelected(!selectedEntry.isSelected);

            // The hook runs before listeners are told, and in multiselect mode both also follow a
            // toggle that turned the entry off.
            OnEntrySelected(selectedEntry);
            RaiseOnEntrySelected(selectedEntry);
        }

        protected virtual void OnEntrySelected(T entry)
        {
        }

        protected void RaiseOnEntrySelected(T entry) => onEntrySelected?.Invoke(this, entry);

        private void Entry_OnSelectEntry(object sender, object e) => SelectEntryInternal(sender as T);
    }
}
