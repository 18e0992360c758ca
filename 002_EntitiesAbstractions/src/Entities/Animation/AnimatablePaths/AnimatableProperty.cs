/*
 * Reads a value from an owner object by walking a dot-separated path, one public instance property
 * or field per segment.
 */
using System;
using System.Reflection;

namespace Entities.Animation.AnimatablePaths {
    /// <summary>The value a property path names in a component, read member by member (case-insensitively, so "localPosition.x"
    /// reads the X of the localPosition vector).</summary>
    public class AnimatableProperty {
        private const BindingFlags MEMBER_FLAGS = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

        private readonly object _owner;
        private readonly string _path;

        public AnimatableProperty(object owner, string path) {
            _owner = owner;
            _path = path;
        }

        public object GetValue() {
            var value = _owner;
            // A null or empty path returns the owner itself, which may be null.
            if (string.IsNullOrEmpty(_path)) return value;
            foreach (var name in _path.Split('.')) {
                // A null reached partway through throws, and so does a null owner when the path is
                // non-empty.
                var type = value?.GetType() ?? throw new InvalidOperationException($"'{_path}' reaches null before '{name}'.");
                var property = type.GetProperty(name, MEMBER_FLAGS);
                // A property wins over a field of the same name; fields are looked up only when no
                // property matches.
                var field = property == null ? type.GetField(name, MEMBER_FLAGS) : null;
                if (property == null && field == null) throw new MissingMemberException(type.Name, name);
                value = property != null ? property.GetValue(value) : field.GetValue(value);
            }
            return value;
        }
    }
}
