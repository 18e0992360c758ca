using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Entities.Components {
    /// <summary>The base of every component: the entity it belongs to, its names, and its property-change report
    /// to the world (see IWorldOfEntities.RegisterComponentPropertyValueChange).</summary>
    public abstract class EntityComponent {
        [JsonIgnore] public Entity entity { get; internal set; }

        public Guid guid = Guid.NewGuid();

        /// <summary>The type name, e.g. "CoilProComponent".</summary>
        [JsonIgnore] public string Name => GetType().Name;

        /// <summary>The type name without "Component", words spaced: "Coil Pro".</summary>
        [JsonIgnore] public string FriendlyName => Regex.Replace(Regex.Replace(Name, "Component$", ""), "(?<=[a-z])(?=[A-Z])", " ");

        /// <summary>Sets a field and reports the change to the world when the value differs.</summary>
        protected bool SetProperty<T>(ref T field, T value, string propertyName) {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged(string propertyName) {
            entity?.world?.NotifyComponentPropertyValueChanged(this, propertyName);
        }
    }
}
