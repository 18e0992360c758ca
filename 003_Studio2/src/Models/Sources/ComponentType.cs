/*
 * Display and add-to-entity wrapper for a component type.
 */
using System;
using Entities;
using Entities.Components;

namespace Studio2.Scripts.Models.Sources
{
    public class ComponentType
    {
		private readonly Type _type;
		public string Title { get; private set; }

		public ComponentType() => _type = null;

		public ComponentType(Type type)
		{
			_type = type;
			// Creates a throwaway instance to read FriendlyName, so the type needs a parameterless
			// constructor; types that are not components fall back to type.Name.
			Title = (Activator.CreateInstance(type) as EntityComponent)?.FriendlyName ?? type.Name;
		}
		public void AddTo(Entity entity) => StudioRuntimeUnity.sceneManager.GetActiveIStudioScene().AddComponent(entity, _type);
		
		public override string ToString() => Title;
    }
}
