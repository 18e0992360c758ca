/*
 * Builds the details-panel tree for an object by reflection. GetDetails picks out the exposable
 * public instance members, and CreateDetail turns each one into a leaf, a list container or a
 * nested class container. Nested containers call GetDetails again, so the tree is built
 * recursively. GetProperties pairs a component or plain object with a world inside an
 * ExposedComponent or ExposedObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reflection;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.Components.Reference;
using Entities.ExposedDetails.DetailContainers;
using Entities.ExposedDetails.RootContainers;
using Entities.Persistence.IWorld;

namespace Entities.ExposedDetails {
    /// <summary>Finds what the details panel shows of an object: its public fields and its public get/set
    /// properties (of the object's own classes, not the component base), each as a leaf or a container.</summary>
    public static class ExposedPropertyFactory {
        private const BindingFlags MEMBERS = BindingFlags.Instance | BindingFlags.Public;

        public static ExposedComponent GetProperties(EntityComponent component, IWorldOfEntities world) => new(component, world);

        public static ExposedObject GetProperties(object target, IWorldOfEntities world) => new(target, world);

        public static List<BaseExposedDetail> GetDetails(object target) {
            var details = new List<BaseExposedDetail>();
            if (target == null)
                return details;
            foreach (var member in target.GetType().GetMembers(MEMBERS)) {
                // Members declared on EntityComponent itself or on object are skipped. An override
                // declared in a subclass has the subclass as its declaring type, so it is kept.
                if (member.DeclaringType == typeof(EntityComponent) || member.DeclaringType == typeof(object))
                    continue;
                // The arms are tried in order. A property needs a public get and set and no
                // indexer parameters. A field is taken unless it holds a delegate. A get-only
                // property is taken only when its type is an IEventList. Methods, constructors,
                // events and everything else fall to the last arm. Values are wrapped in a Func so
                // they are read only if CreateDetail needs them.
                var (type, value, exposable) = member switch {
                    PropertyInfo p when p.GetMethod?.IsPublic == true && p.SetMethod?.IsPublic == true && p.GetIndexParameters().Length == 0
                        => (p.PropertyType, (Func<object>)(() => p.GetValue(target)), true),
                    FieldInfo f when !typeof(Delegate).IsAssignableFrom(f.FieldType) => (f.FieldType, () => f.GetValue(target), true),
                    PropertyInfo p when typeof(IEventList).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0
                        => (p.PropertyType, () => p.GetValue(target), true),
                    _ => (null, null, false)
                };
                if (!exposable)
                    continue;
                var detail = CreateDetail(target, member, type, value);
                if (detail != null)
                    details.Add(detail);
            }
            return details;
        }

        private static BaseExposedDetail CreateDetail(object owner, MemberInfo member, Type type, Func<object> value) {
            // Leaf types are checked first, so a string member becomes a leaf even though string
            // is a class and an IEnumerable.
            if (TryGetLeafType(type, out var leafType))
                return new ExposedLeaf(owner, member, leafType);
            // A list member whose current value is null produces no detail.
            if (typeof(IEventList).IsAssignableFrom(type))
                return value() is IEventList list ? new ExposedEventListContainer(member.Name, list) : null;
            // Any other class becomes a nested container. IEnumerable classes such as arrays or
            // List<T> are dropped, as are null values and structs other than the leaf types.
            if (type.IsClass && type != typeof(object) && !typeof(System.Collections.IEnumerable).IsAssignableFrom(type))
                return value() is { } nested ? new ExposedClassContainer(member.Name, nested) : null;
            return null;
        }

        private static bool TryGetLeafType(Type type, out ExposedPropertyType leafType) {
            // Container is the fallback meaning "not a leaf". A double maps to Float, while a
            // List<int> reaches the fallback, so this method returns false for it.
            leafType = type switch {
                _ when type == typeof(bool) => ExposedPropertyType.Bool,
                _ when type == typeof(int) => ExposedPropertyType.Int,
                _ when type == typeof(float) || type == typeof(double) => ExposedPropertyType.Float,
                _ when type == typeof(string) => ExposedPropertyType.String,
                _ when type == typeof(Vector3) => ExposedPropertyType.Vector3,
                _ when type == typeof(Quaternion) => ExposedPropertyType.Quaternion,
                _ when type == typeof(EntityTypes.Color.Color) => ExposedPropertyType.Color,
                _ when type.IsEnum => ExposedPropertyType.Enum,
                _ when type == typeof(Entity) => ExposedPropertyType.Entity,
                _ when typeof(IComponentReference).IsAssignableFrom(type) => ExposedPropertyType.ComponentReference,
                _ => ExposedPropertyType.Container
            };
            return leafType != ExposedPropertyType.Container;
        }
    }
}
