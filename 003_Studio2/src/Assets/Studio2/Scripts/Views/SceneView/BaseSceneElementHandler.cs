/*
 * Keeps two guid-keyed maps, one from each scene element's guid to the element and one to its
 * outliner item, and builds, looks up and removes items through them. CreateSceneItem builds the
 * item via the subclass constructor, records both entries and adds it to the view if one was set;
 * RemoveSceneItem undoes each step and disposes the item. Lookups by guid throw for unknown keys,
 * and the element and item overloads log the failure before rethrowing. The non-generic interface
 * members cast to T or K and delegate to the typed ones.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Entities;
	using Entities.Components;
	using global::Studio2.Scripts.Managers;
	using global::Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
	using Serilog;
	using StudioRuntimes.Utilities;

	public abstract class BaseSceneElementHandler<T, K> : ISceneElementHandler<T, K> where T : ISceneElement where K : ISceneOutlinerItem
	{
		protected readonly ILogger Logger;

		protected StudioRuntimes.IStudioScene ActiveScene;

		protected ISceneOutlinerView View;

		/// <summary>
		/// Mixpanel tracker.
		/// </summary>
		protected readonly IStudioMixPanelTrackingManager MixPanelTrackingManager;

		/// <summary>
		/// Creation keys both maps by the element's guid, while removal and item-based lookups use
		/// item.Guid, so an item's Guid must equal its element's guid.
		/// </summary>
		private readonly Dictionary<Guid, K> _guidToSceneItemDict = new Dictionary<Guid, K>();

		private readonly Dictionary<Guid, T> _guidToSceneElementDict = new Dictionary<Guid, T>();

		public BaseSceneElementHandler(IStudioMixPanelTrackingManager mixPanelTrackingManager, ILogger logger)
		{
			// ForContext tags every log entry from this handler with its closed generic type.
			Logger = logger.ForContext<BaseSceneElementHandler<T, K>>();
			MixPanelTrackingManager = mixPanelTrackingManager;
		}

		public virtual void Dispose()
		{
			// Only the maps are cleared; items are neither disposed nor removed from the view
			// here.
			ClearDictionaries();
		}

		public virtual void ClearDictionaries()
		{
			_guidToSceneElementDict.Clear();
			_guidToSceneItemDict.Clear();
		}

		public void SetView(ISceneOutlinerView view)
		{
			View = view;
		}

		// sets the current active scene for the handler
		public virtual void SetActiveScene(StudioRuntimes.IStudioScene scene)
		{
			ActiveScene = scene;
		}

		// Creates a scene item instance
		public ISceneOutlinerItem CreateSceneItem(ISceneElement sceneElement)
		{
			// Throws InvalidCastException if the element is not a T.
			return CreateSceneItem((T)sceneElement);
		}
		public virtual K CreateSceneItem(T sceneElement)
		{
			K item = SceneItemConstructor(sceneElement);

			// Save references
			_guidToSceneElementDict.Add(sceneElement.guid, sceneElement);
			// Add throws on a duplicate guid; because the element map is filled first, a repeated
			// create fails before this line and leaves both maps unchanged.
			_guidToSceneItemDict.Add(sceneElement.guid, item);

			// Add to scene view
			View?.AddOutlinerItem(item);
			return item;
		}

		public void RemoveSceneItem(ISceneOutlinerItem item)
		{
			RemoveSceneItem((K)item);
		}

		public virtual void RemoveSceneItem(K item)
		{
			// Remove returns false on a missing key, so an unknown item is still removed from the
			// view and disposed.
			_guidToSceneElementDict.Remove(item.Guid);
			_guidToSceneItemDict.Remove(item.Guid);

			View?.RemoveOutlinerItem(item);

			item.Dispose();
		}

		/// <summary>
		/// Based on scene element guid, returns it's SceneOutlinerItem implementation.
		/// </summary>
		public virtual K GetSceneItem(Guid guid)
		{
			// no check needed, because we always want to know if we have it
			return _guidToSceneItemDict[guid];
		}
		public K GetSceneItem(T sceneElement)
		{
			return GetSceneItem((ISceneElement)sceneElement);
		}

		ISceneOutlinerItem ISceneElementHandler.GetSceneItem(ISceneElement sceneElement)
		{
			return GetSceneItem(sceneElement);
		}

		public K GetSceneItem(ISceneElement sceneElement)
		{
			try
			{
				// A missing key throws KeyNotFoundException; the bare throw rethrows it after
				// logging without resetting its stack trace.
				return GetSceneItem(sceneElement.guid);
			}
			catch
			{
				Logger.Error("Scene Item not found for {SceneElementType} {Name} (ID: {Guid})", sceneElement.GetSceneElementType(), sceneElement.name, sceneElement.guid);
				throw;
			}
		}
		public virtual T GetSceneElement(Guid guid)
		{
			// no check needed, because we always want to know if we have it
			return _guidToSceneElementDict[guid];
		}
		public T GetSceneElement(K item)
		{
			return GetSceneElement((ISceneOutlinerItem)item);
		}

		ISceneElement ISceneElementHandler.GetSceneElement(ISceneOutlinerItem sceneItem)
		{
			return GetSceneElement(sceneItem);
		}

		public T GetSceneElement(ISceneOutlinerItem sceneItem)
		{
			try
			{
				return GetSceneElement(sceneItem.Guid);
			}
			catch
			{
				Logger.Error("Scene Element not found for {SceneItemType} {Name} (ID: {Guid})", sceneItem.ItemType, sceneItem.Name, sceneItem.Guid);
				throw;
			}
		}

		public IReadOnlyList<K> GetAllSceneItems()
		{
			// Returns a copy, so callers may remove items while iterating; order follows
			// dictionary enumeration and is not guaranteed.
			return _guidToSceneItemDict.Values.ToList();
		}

		public IReadOnlyList<T> GetAllSceneElements()
		{
			return _guidToSceneElementDict.Values.ToList();
		}


		public bool HasElements()
		{
			return GetAllSceneItems().Count > 0;
		}

		public void RequestContextMenu(K item)
		{
			item.SetContextMenuItems(GetContextMenuBuilder(item).GetContextMenuItems());
		}

		public void RequestContextMenu(ISceneOutlinerItem item)
		{
			RequestContextMenu((K)item);
		}

		// abstract methods that each child should override
		protected abstract K SceneItemConstructor(T sceneElement);
		protected abstract Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders.ContextMenuBuilderBase GetContextMenuBuilder(K item);
		public abstract void RenameSceneElement(RenameEntryArgs args);
	}
}
