/*
 * Turns an observable data list into view GameObjects, one per non-null item, and keeps them in
 * sync. The source is given once through SetDataSource and is wrapped in a
 * FilteredReadOnlyEventList when filterRuleType is not None. Setting it instantiates the prefab
 * under container for each item, passes the item to the view, and records the pair in
 * objectToGameObject. Later add, remove and move events update the views on the main thread.
 * Dispose destroys all views, detaches from the source and clears it, so a new source can be set.
 * Subclasses customise instantiation, destruction and the create and destroy hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvorix.Smartsuit.Studio;
using Entities;
using Entities.Abstractions.Events;
using Entities.Abstractions.Helper;
using Entities.Abstractions.Generics;
using Entities.ExposedDetails;
using Serilog;
using Assets.Studio2.Scripts.Managers;
using Studio2.Scripts.Managers;
using Studio2.Scripts.FilteredEventLists;
using UnityEngine;
using Logger = Entities.Abstractions.Helper.Logger;
using ILogger = Serilog.ILogger;

namespace Studio2.Scripts.Models
{
    public class ObjectGenericInstancer : InjectableMonoBehaviour, IGenericInstancer
    {
        public RuleType filterRuleType;
        
        protected string ENTRY_PREFIX = "Entry_";

        /// <summary>
        /// Maps each data item to the GameObject created for it. Removal and reordering look views
        /// up here, and duplicate items are rejected.
        /// </summary>
        protected readonly Dictionary<object, GameObject> objectToGameObject =
            new Dictionary<object, GameObject>();
        
        public IFilteredEventListRule FilterRule { get; protected set; }
        private ILogger _logger;

        [SerializeField] protected Transform container;
        [SerializeField] protected GameObject prefabSource;
        protected IViewGeneric prefab;

        private IReadOnlyEventList _dataSource;

        /// <summary>
        /// The setter throws when a source is already set, so Dispose, which nulls it, must run
        /// before another SetDataSource. Assigning a source creates all entries and attaches the
        /// listeners.
        /// </summary>
        protected IReadOnlyEventList DataSource
        {
            get => _dataSource;
            private set
            {
                if (_dataSource != null)
                {
                    throw new InvalidOperationException("You can only set the _datasource once");
                }
                
                _dataSource = value;
                CreateEntries();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<ObjectGenericInstancer>().WithUnityContext(this);
            SetFilterRuleFromRuleType();
            SetPrefab();
            // Without an assigned container, entries are created as children of this object.
            if (container == null)
                container = transform;
        }

        protected virtual void OnDestroy()
        {
            Dispose();
        }

        public void Dispose(bool forceDestroy = false)
        {
            DestroyEntries(forceDestroy);
            RemoveDataSourceHandlers();
            
            // Only a wrapper built by SetDataSource is disposed here; a source used as given is
            // left alone.
            if (filterRuleType != RuleType.None)
            {
                (DataSource as FilteredReadOnlyEventList)?.Dispose();
            }

            _dataSource = null;
        }

        public GameObject GetPrefabSource()
        {
            return prefabSource;
        }

        protected void SetPrefabSource(GameObject prefabSource)
        {
            this.prefabSource = prefabSource;
            SetPrefab();
        }

        private void SetPrefab()
        {
            if (prefabSource == null)
                throw new NullReferenceException("Prefab is null in editor");
            prefab = prefabSource.GetComponent<IViewGeneric>();
        }

        public void SetDataSource(IReadOnlyEventList newDatasource)
        {
            // Any non-None rule type wraps the source. The wrapper filters with FilterRule, which
            // the lookup below fills from the rule manager unless a rule is already set.
            if (filterRuleType != RuleType.None)
            {
                SetFilterRuleFromRuleType();
                var filteredEventList = new FilteredReadOnlyEventList(FilterRule, newDatasource);
                DataSource = filteredEventList;
            }
            else
            {
                DataSource = newDatasource;
            }
        }

        private void SetFilterRuleFromRuleType()
        {
            // The lookup is skipped when a rule already exists, such as one given through
            // SetFilterRule, and for the unit-test rule type.
            if (FilterRule == null && filterRuleType != RuleType.None && filterRuleType != RuleType.FilteredListUnitTestsRule)
            {
                FilterRule = FilteredEventListRuleManager.filterRules[filterRuleType];
            }
        }

        public void SetFilterRule(IFilteredEventListRule filteredEventListRuleObject)
        {
            // Marking the type as manually set makes later SetDataSource calls wrap their source
            // with this rule. The re-filter below applies the rule to a wrapper that already
            // exists.
            filterRuleType = RuleType.ManuallySetFilterRule;
            FilterRule = filteredEventListRuleObject;
            FilterDataSource();
        }
        
        protected void ReInitializeDatasource()
        {
            Dispose();
            CreateEntries();
        }

        protected void CreateEntries()
        {
            foreach (var item in DataSource)
            {
                // Null items get no view; they are logged and skipped.
                if (item != null)
                {
                    CreateEntry(item);
                    continue;
                }

                _logger.Error("Item in {@DataSource} is null", DataSource);
            } 

            AddListenersToDatasource();
        }

        private void AddListenersToDatasource()
        {
            // A filtered source reports inserts with their index, so its views can be placed in
            // order. An unfiltered source uses plain add events, and the new view stays last among
            // the container's children.
            if (filterRuleType != RuleType.None)
            {
                _dataSource.onObjectAddedAt += _dataSource_onObjectAddedAt;
            }
            else
            {
                _dataSource.onObjectAdded += DataSource_onObjectAdded;
            }

            _dataSource.onObjectRemoved += DataSource_onObjectRemoved;
            _dataSource.onObjectMoved += DataSource_onObjectMoved;
        }

        private void CreateEntry(object value)
        {
            if (value == null)
            {
                _logger.Error($"Trying to create a null entry");
                return;
            }

            if (objectToGameObject.ContainsKey(value))
            {
                throw new InvalidOperationException($"Item already exist in list");
            }

            if (prefab == null)
            {
                SetPrefab();
            }

            if(DataSource == null)
            {
                throw new InvalidOperationException("DataSource is null for " + prefab.gameObject.name);
            }
            
            // The source's data type must be assignable from the prefab's data type. On a mismatch
            // the item is logged and gets no view.
            if (!DataSource.GetDataType().IsAssignableFrom(prefab.GetDataType()))
            {
                var prefabType = prefab.GetDataType();
                var dataSourceType = DataSource.GetDataType();
                
                _logger.Error($"Data types between view and data source don't match!!! - {this.name}\n Source expected {dataSourceType} but found prefab of {prefabType}", transform);
                return;
            }

            // A null result, which happens when there is no container, skips the item without
            // recording it.
            IViewGeneric entry = InstantiateEntry(value);
            if (entry == null)
                return; 

            entry.InitializeData(value);
            objectToGameObject.Add(value, entry.gameObject);
            
            OnEntryToBeCreated(entry);
        }

        protected virtual IViewGeneric InstantiateEntry(object value = null)
        {
            if(prefab == null)
            {
                throw new InvalidOperationException("prefab not set");
            }
            
            if (container == null)
            {
                var entryName = ENTRY_PREFIX + prefab.gameObject.name + (value != null ? ((BaseExposedDetail)value).GetFriendlyName() : "");
                Logger.GetLogger<ObjectGenericInstancer>().WithUnityContext(this).Warning("Failed to Instantiate Entry {EntryName}", entryName);
                return null;
            }
            
            IViewGeneric entry = UnityEngine.Object.Instantiate(prefab.gameObject, container).GetComponent<IViewGeneric>();
            entry.gameObject.name = ENTRY_PREFIX + prefab.gameObject.name;
            entry.gameObject.transform.localScale = Vector3.one;
            return entry;
        }
        
        protected virtual void DestroyEntries(bool forceDestroy = false)
        {
            // Iterates a copy, because DestroyItem removes each pair from the dictionary during
            // the loop.
            foreach (var kvp in objectToGameObject.ToList())
            {
                // A destroyed GameObject compares equal to null in Unity, so its pair is skipped
                // and stays in the map.
                if (kvp.Value != null)
                {
                    DestroyItem(kvp.Key, forceDestroy);
                }
            }
        }

        private void RemoveDataSourceHandlers()
        {
            if (_dataSource == null)
            {
                return;
            }
            
            if (filterRuleType != RuleType.None)
            {
                _dataSource.onObjectAddedAt -= _dataSource_onObjectAddedAt;
            }
            else
            {
                _dataSource.onObjectAdded -= DataSource_onObjectAdded;
            }
            
            _dataSource.onObjectRemoved -= DataSource_onObjectRemoved;
            _dataSource.onObjectMoved -= DataSource_onObjectMoved;
        }

        protected virtual void OnEntryToBeCreated(IViewGeneric entry)
        {
            
        }

        protected virtual void OnEntryToBeDestroyed(IViewGeneric entry)
        {
            
        }

        protected virtual void DestroyItem(object listEntry, bool forceDestroy = false)
        {
            // The entry may be a data item or a view. A data item with no recorded view resolves
            // to null, and the entry itself is handed to Destroy only as a GameObject.
            IViewGeneric viewEntry = GuardForEntry(listEntry);
            if (viewEntry == null)
            {
                Destroy(listEntry as GameObject);
                return;
            }
            
            // The view is notified and the hook runs before the GameObject is destroyed and the
            // pair is dropped, so both still see a live entry.
            viewEntry.OnEntryDestroyed();
            OnEntryToBeDestroyed(viewEntry);
            Destroy(viewEntry.gameObject);
            objectToGameObject.Remove(listEntry);
        }

        /// <summary>
        /// Resolves a data item or a view to its IViewGeneric. A view is returned as is and an
        /// unmapped item gives null. An item mapped to a destroyed GameObject throws as a leftover,
        /// and a null argument throws.
        /// </summary>
        protected virtual IViewGeneric GuardForEntry(object listEntry)
        {
            if (listEntry == null)
            {
                throw new NullReferenceException("object shouldnt be null");
            }
            
            IViewGeneric viewEntry = listEntry as IViewGeneric;
            if (viewEntry != null)
            {
                return viewEntry;
            }
            
            if (!objectToGameObject.ContainsKey(listEntry))
            {
                return null;
            }
            
            GameObject value = objectToGameObject[listEntry];
            if (value == null)
            {
                throw new NullReferenceException(listEntry + ": Possible leftover entry in dictionary");
            }
            
            return value.GetComponent<IViewGeneric>();
        }

        public void FilterDataSource()
        {
            if (filterRuleType != RuleType.None)
            {
                (DataSource as FilteredReadOnlyEventList)?.UpdateFilteredList();
            }
        }

        #region Events

        private void DataSource_onObjectRemoved(object sender, object listEntry)
        {
            // Unity objects must be changed on the main thread, so view work is queued through
            // AsyncThread.RunOnMainThread.
            AsyncThread.RunOnMainThread(() => DestroyItem(listEntry));
        }

        private void DataSource_onObjectAdded(object sender, object listEntry)
        {
            AsyncThread.RunOnMainThread(() => CreateEntry(listEntry));
        }
        
        private void _dataSource_onObjectAddedAt(object sender, EventArgsObjectIndex<object> e)
        {
            AsyncThread.RunOnMainThread(() =>
            {
                CreateEntry(e.value);
                // The new view starts as the container's last child. The synthetic move from -1
                // puts it at the reported index; for example, an item inserted at 2 among five
                // views becomes sibling 2.
                DataSource_onObjectMoved(this, new EventArgsMovedObject<object>(e.value, -1, e.index));
            });
        }

        private void DataSource_onObjectMoved(object sender, EventArgsMovedObject<object> e)
        {
            // A move to the same index needs nothing. A move for an item with no view, such as a
            // null or rejected item, is ignored.
            if (e.previousIndex == e.nextIndex)
                return;
            
            if (objectToGameObject.ContainsKey(e.value))
            {
                objectToGameObject[e.value].transform.SetSiblingIndex(e.nextIndex);
            }
        }

        #endregion
    }
}
