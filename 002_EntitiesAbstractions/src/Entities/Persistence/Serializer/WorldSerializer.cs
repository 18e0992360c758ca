/*
 * Converts worlds to and from JSON with Newtonsoft.Json through one shared settings object.
 * Serialize flattens each entity into a record that names its parent by guid and adds the world's
 * takes. Deserialize rebuilds the entities in list order, attaching each one to a parent already
 * read or adding it as a root, then adds the takes and calls OnDeserialize last. The nested
 * resolver saves raw fields for components, animation types and time types, and the binder limits
 * which type names the JSON may request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Entities.Animation.ClipPlayer;
using Entities.Components;
using Entities.Helper;
using Entities.Persistence.IWorld;
using EntityTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Entities.Persistence.Serializer {
    /// <summary>Writes a world to JSON and reads it back: every entity (parents before children) with its
    /// components, each component as its fields under its type name; then the world's takes, as their fields.</summary>
    public static class WorldSerializer {
        /// <summary>
        /// TypeNameHandling.Auto writes a $type name only where the runtime type differs from the
        /// declared one, such as each component in a List&lt;EntityComponent&gt;; the binder checks
        /// those names on reading.
        /// </summary>
        private static readonly JsonSerializerSettings s_settings = new() {
            TypeNameHandling = TypeNameHandling.Auto,
            ContractResolver = new ComponentFieldsResolver(),
            SerializationBinder = new ComponentFieldsResolver.SavedTypesBinder(),
            Formatting = Formatting.Indented,
        };

        /// <summary>
        /// Top-level JSON shape read through the default member rules, so its field names are the
        /// file's keys and renaming one stops existing files from loading.
        /// </summary>
        private class WorldData {
            public string name;
            public List<EntityData> entities = new();
            public List<IClipPlayer> takes = new();
        }

        private class EntityData {
            public Guid guid;
            public string name;
            /// <summary>
            /// Null for a root entity; otherwise the guid of an entity that must appear earlier in
            /// the list.
            /// </summary>
            public Guid? parent;
            public List<EntityComponent> components;
        }

        public static string Serialize(WorldBase world) {
            // Only a World has takes; any other WorldBase saves an empty take list.
            var data = new WorldData { name = world.Name, takes = (world as World)?.clipPlayers.ToList() ?? new() };
            // Deserialize needs each parent listed before its children, so the order of
            // world.Entities must keep parents first.
            foreach (var entity in world.Entities)
                data.entities.Add(new EntityData {
                    guid = entity.guid, name = entity.name, parent = entity.parent?.guid, components = entity.components.ToList()
                });
            return JsonConvert.SerializeObject(data, s_settings);
        }

        public static World Deserialize(string json) {
            // A JSON literal null deserializes to null and becomes an InvalidDataException, not a
            // null world.
            var data = JsonConvert.DeserializeObject<WorldData>(json, s_settings)
                       ?? throw new InvalidDataException("The world data is empty.");
            var world = new World(data.name);
            var byGuid = new Dictionary<Guid, Entity>();
            foreach (var entityData in data.entities) {
                // A missing component list becomes an empty one, not null.
                var entity = new Entity(entityData.name, entityData.guid, entityData.components ?? new List<EntityComponent>());
                // A repeated guid overwrites the earlier map entry, so children read later attach
                // to the later entity.
                byGuid[entity.guid] = entity;
                if (entityData.parent is Guid parentGuid) {
                    // The lookup sees only entities already read, which enforces the parent-first
                    // rule.
                    if (!byGuid.TryGetValue(parentGuid, out var parent))
                        throw new InvalidDataException($"Entity '{entity.name}' comes before its parent {parentGuid}.");
                    entity.SetParent(parent);
                }
                else
                    world.AddEntityAsRoot(entity);
            }
            // Takes are added only after every entity exists, and OnDeserialize runs last so the
            // ids the takes keep can resolve against the rebuilt scene; a missing take list adds
            // nothing.
            foreach (var take in data.takes ?? new List<IClipPlayer>())
                world.AddClipPlayer(take);
            world.OnDeserialize();
            return world;
        }

        /// <summary>A component's saved fields, as the world file holds them.</summary>
        public static string SerializeComponent(EntityComponent component) => JsonConvert.SerializeObject(component, s_settings);

        /// <summary>Puts saved fields back into a component.</summary>
        public static void PopulateComponent(string json, EntityComponent component) =>
            JsonConvert.PopulateObject(json, component, new JsonSerializerSettings {
                TypeNameHandling = TypeNameHandling.Auto, ContractResolver = s_settings.ContractResolver,
                SerializationBinder = s_settings.SerializationBinder,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            });

        /// <summary>
        /// The UTF-8 bytes of the same JSON that Serialize returns.
        /// </summary>
        public static byte[] SerializeToBytes(WorldBase world) => Encoding.UTF8.GetBytes(Serialize(world));

        public static World DeserializeFromBytes(byte[] bytes) {
            // Null and zero-length input fail here with the same message as a null JSON document.
            if (bytes == null || bytes.Length == 0)
                throw new InvalidDataException("The world data is empty.");
            return Deserialize(Encoding.UTF8.GetString(bytes));
        }

        /// <summary>
        /// File.WriteAllText replaces any existing file at the path.
        /// </summary>
        public static void SaveToFileWorld(string path, WorldBase world) => File.WriteAllText(path, Serialize(world));

        /// <summary>Saves a world as a resource file, named after the world when the path is a folder.</summary>
        public static void SaveWorldResource(string path, WorldBase world) {
            // A path naming an existing folder gets a file name: a world named "Stage" saves as
            // Stage.entities inside it, and an unnamed world as world.entities. Any other path is
            // used as given.
            if (Directory.Exists(path))
                path = Path.Combine(path, (string.IsNullOrEmpty(world.Name) ? "world" : world.Name) + ".entities");
            SaveToFileWorld(path, world);
        }

        public static World LoadFromFileWorld(string path) => Deserialize(File.ReadAllText(path));

        /// <summary>Components and takes (the animation model and its times) are saved as their fields (public or not, of
        /// the whole class chain), never their events nor their links to the world, its entities and components (a take
        /// keeps those by id, found again in <see cref="World.OnDeserialize"/>), as Unity saves serialized fields. A take's
        /// object is made without its constructor: its saved fields are all it holds.</summary>
        private class ComponentFieldsResolver : DefaultContractResolver {
            /// <summary>
            /// True for components, for any type whose namespace starts with Entities.Animation
            /// (sub-namespaces included), and for the two time types; every other type keeps
            /// Newtonsoft's default handling.
            /// </summary>
            private static bool IsSavedAsFields(Type type) => typeof(EntityComponent).IsAssignableFrom(type) ||
                type.Namespace?.StartsWith("Entities.Animation") == true || type == typeof(TimeLong) || type == typeof(TimeRangeLong);

            protected override JsonObjectContract CreateObjectContract(Type objectType) {
                var contract = base.CreateObjectContract(objectType);
                // Only types with no usable default constructor get the uninitialized creator; for
                // those, field initializers do not run, so a field absent from the JSON stays at
                // its type's default.
                if (IsSavedAsFields(objectType) && contract.DefaultCreator == null)
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                return contract;
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType) {
                if (!IsSavedAsFields(objectType))
                    return base.GetSerializableMembers(objectType);
                // Delegates, Entity, component and world fields are left out, as are
                // [NonSerialized] fields, so nothing saved reaches back into the live scene.
                var members = new List<MemberInfo>();
                // Each level of the class chain is read with DeclaredOnly, so each field is listed
                // once and private fields of base classes are included.
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    members.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !typeof(Delegate).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(Entity) && !f.IsNotSerialized
                                    && !typeof(EntityComponent).IsAssignableFrom(f.FieldType) && !typeof(IWorldOfEntities).IsAssignableFrom(f.FieldType)));
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
                var property = base.CreateProperty(member, memberSerialization);
                // These fields are forced readable and writable, so private and readonly fields
                // round-trip.
                if (member is FieldInfo field && IsSavedAsFields(field.DeclaringType)) {
                    property.Readable = true;
                    property.Writable = true;
                    // Backing fields take their property's name: "<start>k__BackingField" becomes
                    // "start", so TimeRangeLong saves the keys start and end.
                    property.PropertyName = field.Name.Replace("<", "").Replace(">k__BackingField", "");
                }
                return property;
            }

            /// <summary>Resolves embedded type names only to the types a world file holds.</summary>
            internal sealed class SavedTypesBinder : DefaultSerializationBinder {
                public override Type BindToType(string assemblyName, string typeName) {
                    // The default binder resolves the name first; a resolved type outside the list
                    // is rejected here, before any instance of it is made.
                    var type = base.BindToType(assemblyName, typeName);
                    if (!IsAllowed(type))
                        throw new JsonSerializationException($"Type '{typeName}' is not allowed in world data.");
                    return type;
                }

                private static bool IsAllowed(Type type) {
                    // Arrays are judged by their element type, so int[] passes and an array of an
                    // unlisted type does not.
                    if (type.IsArray) return IsAllowed(type.GetElementType());
                    // A generic type from System.Collections.Generic passes only if every type
                    // argument does: List<EntityComponent> passes, but Dictionary<string, object>
                    // fails on object.
                    if (type.IsGenericType && type.Namespace == "System.Collections.Generic")
                        return type.GetGenericArguments().All(IsAllowed);
                    // Besides primitives, enums, strings and Guid, only field-saved types and take
                    // types may be named; decimal and DateTime are not primitive, so a $type
                    // naming either is refused.
                    return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid)
                           || IsSavedAsFields(type) || typeof(IClipPlayer).IsAssignableFrom(type);
                }
            }
        }
    }
}
