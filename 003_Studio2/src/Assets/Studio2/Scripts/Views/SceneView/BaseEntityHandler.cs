namespace Assets.Studio2.Scripts.Views.SceneView
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Entities;
	using Entities.Components;
	using Entities.Components.Animation;
	using Entities.Components.LiveInput;
	using Entities.Events;
	using Entities.Persistence.IWorld;
	using global::Studio2.Scripts.Managers;
	using Serilog;
	using global::Studio2.Scripts.Utilities;

	public abstract class BaseEntityHandler<K> : BaseSceneElementHandler<Entity, K>, IBaseEntityHandler where K : ISceneOutlinerItem
	{
		/// <summary>
		/// Public event fired whenever the visibility of any item being handled by this class
		/// changes
		/// </summary>
		public event EventHandler<IHasVisibilityState> onVisibilityChanged;

		/// <summary>
		/// Maps each world registration id to the Guid of the item that owns it. It is used both to
		/// route events and to unregister on removal.
		/// </summary>
		private readonly Dictionary<int, Guid> _componentPropertyChangeIds = new Dictionary<int, Guid>();

		public BaseEntityHandler(IStudioMixPanelTrackingManager mixPanelTrackingManager, ILogger logger) : base(mixPanelTrackingManager, logger)
		{

		}

		public override void ClearDictionaries()
		{
			base.ClearDictionaries();
			_componentPropertyChangeIds.Clear();
		}

		public override K CreateSceneItem(Entity sceneElement)
		{
			K item = base.CreateSceneItem(sceneElement);
			IWorldOfEntities world = ActiveScene.world;

			// Removing before adding keeps exactly one subscription however many items are
			// created.
			world.OnComponentPropertyValueChanged -= World_OnComponentPropertyValueChanged;
			world.OnComponentPropertyValueChanged += World_OnComponentPropertyValueChanged;

			foreach (var id in RegisterComponentPropertyValueChanges(world, sceneElement))
			{
				// The indexer overwrites, so an id returned twice stays mapped to the latest item.
				_componentPropertyChangeIds[id] = item.Guid;
			}

			// Undone in RemoveSceneItem.
			sceneElement.onEntityRenamed += Entity_onEntityRenamed;

			return item;
		}

		public override void RemoveSceneItem(K item)
		{
			// Looked up before base removal, which drops the element from the dictionaries.
			var entity = GetSceneElement(item);
			entity.onEntityRenamed -= Entity_onEntityRenamed;
			base.RemoveSceneItem(item);

			IWorldOfEntities world = ActiveScene.world;
			// ToList takes a snapshot, because removing entries while enumerating the dictionary
			// would throw.
			foreach (var pair in _componentPropertyChangeIds.Where(x => x.Value == item.Guid).ToList())
			{
				world.UnRegisterComponentPropertyValueChange(pair.Key);
				_componentPropertyChangeIds.Remove(pair.Key);
			}

			// Detached once no registrations remain. The next CreateSceneItem attaches it again.
			if (_componentPropertyChangeIds.Count == 0)
			{
				world.OnComponentPropertyValueChanged -= World_OnComponentPropertyValueChanged;
			}
		}

		/// <summary>
		/// Main entry point for events that are registered in this class. Note: Not all changes
		/// to components on entities are registered. (See `RegisterComponentPropertyValueChanges` for
		/// a list of registered changes)
		/// </summary>
		protected virtual void World_OnComponentPropertyValueChanged(object sender, ComponentPropertyChangedEvent args)
		{
			// Changes whose id was not registered by this handler are ignored.
			if (!_componentPropertyChangeIds.TryGetValue(args.Key, out Guid guid))
			{
				return;
			}

			OnComponentPropertyValueChanged(GetSceneItem(args.Component.entity.guid), args.Component);
		}

		/// <summary>
		/// Handles all changed for properties relating to components for items in this base class.
		/// </summary>
		protected virtual void OnComponentPropertyValueChanged(K item, EntityComponent component)
		{
			switch (component)
			{
				// Only items that implement IHasVisibilityState take part in visibility changes.
				case AnimatableComponent animatableComponent when item is IHasVisibilityState visbilityStateItem:
					visbilityStateItem.SetVisibilityState(animatableComponent.entityVisibilityState);
					onVisibilityChanged?.Invoke(this, visbilityStateItem);
					break;
				case CoilProComponent:
				case TransformComponent:
					SceneTransformHelper.TryUpdateTransformHandles(item);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// This method registers component changes to let the `BaseEntityHandler` handle them appropriately.
		/// If you wish to act on a property from one of your inheritors, override it!
		/// </summary>
		protected virtual List<int> RegisterComponentPropertyValueChanges(IWorldOfEntities world, Entity sceneElement)
		{
			return new List<int>();
		}

		/// <summary>
		/// Renames a scene element in the scene, and any view. 
		/// </summary>
		/// <param name="renameEntryArgs"></param>
		public override void RenameSceneElement(RenameEntryArgs renameEntryArgs)
		{
			Entity entity = GetSceneElement(renameEntryArgs.Entry.Guid);
			// The item's displayed name is updated by Entity_onEntityRenamed, not here.
			ActiveScene.RenameEntity(entity, renameEntryArgs.NewName);
		}

		private void Entity_onEntityRenamed(object sender, string e)
		{
			// Relies on the sender being the renamed Entity.
			Entity entity = sender as Entity;
			K sceneItem = GetSceneItem(entity);
			sceneItem.SetName(entity.name);
		}
	}
}
