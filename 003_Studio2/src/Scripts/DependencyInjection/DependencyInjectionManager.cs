/*
 * Builds a key-to-object library from the members of the assigned DependencyEnvironment that carry
 * an IInjectTargetAttribute, then fills marked members of other objects from it. The first Solve,
 * indexer or lookup call builds the library, and later calls reuse it; in the editor, the public
 * lookups rebuild it on every call. For each target type, Solve caches the reflection results for
 * six kinds of marked member once: fields and properties for keyed, hierarchy and child-path
 * injection. It then writes values on every call. Missing keys and null entries are logged as
 * warnings and yield null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Serilog;

using UnityEngine;

using AppLogger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.DependencyInjection
{
    internal class DependencyInjectionManager : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned before the first Solve or lookup, because SolveEnvironment reads it
        /// through GetType and GetValue without a null check.
        /// </summary>
        public DependencyEnvironment environment;
        /// <summary>
        /// False until SolveEnvironment first runs. Nothing sets it back, so outside the editor the
        /// library is built once per manager instance.
        /// </summary>
        private bool environmentSolved;

        /// <summary>
        /// Solves the environment
        /// Ensures that no environment is marked for injection but passed in as null property and are exposed for injection
        /// </summary>
        private void SolveEnvironment()
        {
            // The flag is raised before scanning, so if a scan throws part way, later calls that
            // check the flag do not repeat it.
            environmentSolved = true;
            // Clearing lets the editor-time rebuilds in the indexer and lookup methods start fresh
            // instead of meeting their own earlier keys in Add.
            dependencyLibrary.Clear();
            //Looks in the Environment class and get all the properties and fields that are marked for
            //dependency injection and adds them to the dependency library dictionary
            foreach (var field in environment.GetType().GetFields(
                                                                  BindingFlags.Instance |
                                                                  BindingFlags.Public | BindingFlags.NonPublic)
                         .Where(prop => prop.IsDefined(typeof(IInjectTargetAttribute), true)))
            {
                // The query above omits DeclaredOnly, so public fields inherited from base
                // environment types are included; this is how StudioEnvironment exposes
                // StudioEnvironmentBase's fields. Only the first IInjectTargetAttribute on each
                // field is used.
                foreach (var attribute in field.GetCustomAttributes())
                {
                    if (attribute is IInjectTargetAttribute inject)
                    {
                        // Dictionary.Add throws if another member already claimed this key, so
                        // each key may belong to one member only. A null value is still stored, so
                        // GetObject later finds the key and returns null with its own warning.
                        dependencyLibrary.Add(inject.KeyObject, GetFieldValue(field));
                        if (dependencyLibrary[inject.KeyObject] != null) break;
                        _logger.Warning("DI-warning:" + inject.KeyObject + " is set to null...");
                        break;
                    }
                }
            }

            // Stores what an IScriptableObjectInitializer resolves rather than the initializer
            // itself. For ComponentObjectInitializer, the scene search therefore happens while the
            // library is built, not when a key is requested.
            object GetFieldValue(FieldInfo field)
            {
                var objectValue = field.GetValue(environment);
                if (objectValue is IScriptableObjectInitializer init)
                {
                    return init.Scriptable;
                }

                return objectValue;
            }

            object GetPropertyValue(PropertyInfo field)
            {
                var objectValue = field.GetValue(environment);
                if (objectValue is IScriptableObjectInitializer init)
                {
                    return init.Scriptable;
                }

                return objectValue;
            }

            // Unlike the field scan, DeclaredOnly limits properties to those declared on the
            // environment's concrete type, so marked properties inherited from a base environment
            // are not registered.
            foreach (var property in environment.GetType().GetProperties(BindingFlags.DeclaredOnly |
                                                                          BindingFlags.Instance |
                                                                          BindingFlags.Public | BindingFlags.NonPublic)
                         .Where(prop => prop.IsDefined(typeof(IInjectTargetAttribute), true)))
            {
                foreach (var attribute in property.GetCustomAttributes())
                {
                    if (attribute is IInjectTargetAttribute inject)
                    {
                        // Properties share one key space with fields, so a property and a field
                        // carrying the same key also make Add throw.
                        dependencyLibrary.Add(inject.KeyObject, GetPropertyValue(property));
                        if (dependencyLibrary[inject.KeyObject] != null) break;
                        _logger.Warning("DI-warning:" + inject.KeyObject + " is set to null...");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles one object. On first sight of its runtime type it fills the cached member lists,
        /// then it writes every marked member. The debug flag logs only while lists are being built
        /// and while hierarchy fields resolve, so a debug call for an already cached type logs
        /// hierarchy fields only.
        /// </summary>
        public void Solve(object script, bool debug = false)
        {
            if (!environmentSolved) SolveEnvironment();
            // Caches are keyed by the exact runtime type, so a derived class gets its own entry
            // even when its base class was already scanned.
            if (!fieldCache.ContainsKey(script.GetType()))
            {
                // The loop below climbs BaseType with DeclaredOnly. Private injected fields of
                // base classes are therefore collected, and each field is seen at exactly one
                // level.
                List<(IInjectAttribute, FieldInfo)> fieldInfos = new List<(IInjectAttribute, FieldInfo)>();
                //Gets all the attribute fields and pairs them up with the attribute value
                for (var type = script.GetType(); type != null; type = type.BaseType) // base classes' private fields too
                foreach (FieldInfo field in type
                             .GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance |
                                        BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // Only the first IInjectAttribute on a field is recorded.
                    foreach (var attribute in field.GetCustomAttributes())
                    {
                        if (attribute is IInjectAttribute inject)
                        {
                            if (debug) _logger.Debug("DIDebug: Adding:" + field.Name);
                            fieldInfos.Add((inject, field));
                            break;
                        }
                    }
                }

                fieldCache.Add(script.GetType(), fieldInfos);
            }

            if (!propertyCache.ContainsKey(script.GetType()))
            {
                // Unlike the field loop, properties are read only from the concrete type, so
                // injected properties declared in a base class are skipped.
                List<(IInjectAttribute, PropertyInfo)> propertyInfos = new List<(IInjectAttribute, PropertyInfo)>();
                //Gets all the attribute properties and pairs them up with the attribute value
                foreach (var property in script.GetType()
                             .GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance |
                                            BindingFlags.Public | BindingFlags.NonPublic))
                {
                    foreach (var attribute in property.GetCustomAttributes())
                    {
                        if (attribute is IInjectAttribute inject)
                        {
                            if (debug) _logger.Debug("DIDebug: Adding:" + property.Name);
                            propertyInfos.Add((inject, property));
                            break;
                        }
                    }
                }

                propertyCache.Add(script.GetType(), propertyInfos);
            }

            if (!fieldHierarchyCache.ContainsKey(script.GetType()))
            {
                // Hierarchy and path lookups need a transform. Non-Component objects get empty
                // lists, so the later loops never cast them to Component.
                if (script is Component)
                {
                    List<(IHierarchyInjectableAttribute, FieldInfo)> infos =
                        new List<(IHierarchyInjectableAttribute, FieldInfo)>();
                    // Only fields declared on the concrete type are checked for hierarchy
                    // attributes, unlike the keyed field scan.
                    foreach (var field in script.GetType()
                                 .GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance |
                                            BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        foreach (var attribute in field.GetCustomAttributes())
                        {
                            if (attribute is IHierarchyInjectableAttribute inject)
                            {
                                if (debug) _logger.Debug("DIDebug: Adding:" + field.Name);
                                infos.Add((inject, field));
                                break;
                            }
                        }
                    }

                    fieldHierarchyCache.Add(script.GetType(), infos);
                }
                else
                {
                    fieldHierarchyCache.Add(script.GetType(), new List<(IHierarchyInjectableAttribute, FieldInfo)>());
                }
            }

            if (!propertyHierarchyCache.ContainsKey(script.GetType()))
            {
                if (script is Component)
                {
                    List<(IHierarchyInjectableAttribute, PropertyInfo)> infos =
                        new List<(IHierarchyInjectableAttribute, PropertyInfo)>();
                    foreach (var property in script.GetType()
                                 .GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance |
                                                BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        foreach (var attribute in property.GetCustomAttributes())
                        {
                            if (attribute is IHierarchyInjectableAttribute inject)
                            {
                                if (debug) _logger.Debug("DIDebug: Adding:" + property.Name);
                                infos.Add((inject, property));
                                break;
                            }
                        }
                    }

                    propertyHierarchyCache.Add(script.GetType(), infos);
                }
                else
                {
                    propertyHierarchyCache.Add(script.GetType(),
                        new List<(IHierarchyInjectableAttribute, PropertyInfo)>());
                }
            }

            if (!fieldPathCache.ContainsKey(script.GetType()))
            {
                if (script is Component)
                {
                    List<(IChildPathInjectableAttribute, FieldInfo)> infos =
                        new List<(IChildPathInjectableAttribute, FieldInfo)>();
                    // Path attributes are also read only from members declared on the concrete
                    // type.
                    foreach (var field in script.GetType()
                                 .GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance |
                                            BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        foreach (var attribute in field.GetCustomAttributes())
                        {
                            if (attribute is IChildPathInjectableAttribute inject)
                            {
                                if (debug) _logger.Debug("DIDebug: Adding:" + field.Name);
                                infos.Add((inject, field));
                                break;
                            }
                        }
                    }

                    fieldPathCache.Add(script.GetType(), infos);
                }
                else
                {
                    fieldPathCache.Add(script.GetType(), new List<(IChildPathInjectableAttribute, FieldInfo)>());
                }
            }

            if (!propertyPathCache.ContainsKey(script.GetType()))
            {
                if (script is Component)
                {
                    List<(IChildPathInjectableAttribute, PropertyInfo)> infos =
                        new List<(IChildPathInjectableAttribute, PropertyInfo)>();
                    foreach (var property in script.GetType()
                                 .GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance |
                                                BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        foreach (var attribute in property.GetCustomAttributes())
                        {
                            if (attribute is IChildPathInjectableAttribute inject)
                            {
                                if (debug) _logger.Debug("DIDebug: Adding:" + property.Name);
                                infos.Add((inject, property));
                                break;
                            }
                        }
                    }

                    propertyPathCache.Add(script.GetType(), infos);
                }
                else
                {
                    propertyPathCache.Add(script.GetType(),
                        new List<(IChildPathInjectableAttribute, PropertyInfo)>());
                }
            }

            //Sets Fields
            foreach ((IInjectAttribute attribute, FieldInfo field) in fieldCache[script.GetType()])
            {
                // Writes run in this order: keyed fields, keyed properties, hierarchy fields,
                // hierarchy properties, path fields, path properties. A member carrying two kinds
                // of attribute is written twice and the later write wins; a field with both
                // StudioInject and an IChildPathInjectableAttribute ends up holding the path
                // result. A missing key writes null over any serialized value.
                SetField(field, script, GetObject(attribute.KeyObject));
            }

            //Sets Properties
            foreach ((IInjectAttribute attribute, PropertyInfo property) in propertyCache[script.GetType()])
            {
                SetField(property, script, GetObject(attribute.KeyObject));
            }

            foreach ((IHierarchyInjectableAttribute attribute, FieldInfo field) in fieldHierarchyCache[
                script.GetType()])
            {
                // In debug mode the component is looked up two extra times just to print it; the
                // value written below comes from a separate lookup.
                if (debug)
                    _logger.Debug("DIDEbug: Solving: " + field.Name + " == " +
                                  GetHierarchyObject(script as Component, field.FieldType, attribute.GetDirection()),
                        GetHierarchyObject(script as Component, field.FieldType, attribute.GetDirection()));
                SetField(field, script, GetHierarchyObject(script as Component, field.FieldType, attribute.GetDirection()));
            }

            foreach ((IHierarchyInjectableAttribute attribute, PropertyInfo property) in
                     propertyHierarchyCache[script.GetType()])
            {
                SetField(property, script, GetHierarchyObject(script as Component, property.PropertyType, attribute.GetDirection()));
            }

            foreach ((IChildPathInjectableAttribute attribute, FieldInfo field) in fieldPathCache[script.GetType()])
            {
                // If the child or component is not found, the member is set to null, replacing
                // whatever it held.
                SetField(field, script, GetPathObject(script as Component, field.FieldType, attribute.GetPath()));
            }

            foreach ((IChildPathInjectableAttribute attribute, PropertyInfo property) in
                     propertyPathCache[script.GetType()])
            {
                SetField(property, script, GetPathObject(script as Component, property.PropertyType, attribute.GetPath()));
            }
        }

        /// <summary>
        /// Writes a field or property by reflection and logs any failure instead of rethrowing it,
        /// for example a value of the wrong type or a property without a setter. One bad member
        /// therefore does not stop the rest of Solve.
        /// </summary>
        private static void SetField(MemberInfo member, object instance, object value)
        {
            try
            {
                switch (member.MemberType)
                {
                    case MemberTypes.Property:
                        (member as PropertyInfo)!.SetValue(instance, value);
                        break;
                    case MemberTypes.Field:
                        (member as FieldInfo)!.SetValue(instance, value);
                        break;
                    // This throw lands in the catch below, so other member kinds are logged rather
                    // than reaching the caller.
                    default:
                        throw new Exception("Member not implemented");
                }
            }
            catch (Exception ex)
            {
                AppLogger.GetLogger<DependencyInjectionManager>()
                    .Error(ex, $"Error assigning Field:{member.Name}\n{ex}");
            }
        }

        /// <summary>
        /// Filled only by SolveEnvironment. With the shown attributes the keys are boxed
        /// StudioInjectionKey values, which compare by value, so a key from
        /// StudioDependencyTargetAttribute matches the same value from StudioInjectAttribute.
        /// </summary>
        private readonly Dictionary<object, object> dependencyLibrary = new Dictionary<object, object>();
        /// <summary>
        /// Per-type reflection caches built by Solve. Entries are never removed, and a type with no
        /// marked members still gets an empty list so it is not scanned again.
        /// </summary>
        private Dictionary<Type, List<(IInjectAttribute, FieldInfo)>> fieldCache = new();
        private Dictionary<Type, List<(IInjectAttribute, PropertyInfo)>> propertyCache = new();
        private Dictionary<Type, List<(IHierarchyInjectableAttribute, FieldInfo)>> fieldHierarchyCache = new();
        private Dictionary<Type, List<(IHierarchyInjectableAttribute, PropertyInfo)>> propertyHierarchyCache = new();
        private Dictionary<Type, List<(IChildPathInjectableAttribute, FieldInfo)>> fieldPathCache = new();
        private Dictionary<Type, List<(IChildPathInjectableAttribute, PropertyInfo)>> propertyPathCache = new();

        /// <summary>
        /// Maps a direction to Unity's component search. SELF looks on the same GameObject; CHILD
        /// and PARENT check that GameObject first, then search down or up. Any other direction
        /// yields null.
        /// </summary>
        private object GetHierarchyObject(Component script, Type type, HierarchyInjectionDirection direction)
        {
            switch (direction)
            {
                case HierarchyInjectionDirection.SELF:
                    return script.GetComponent(type);
                case HierarchyInjectionDirection.CHILD:
                    return script.GetComponentInChildren(type);
                case HierarchyInjectionDirection.PARENT:
                    return script.GetComponentInParent(type);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The path is relative to this transform and may use slashes to go down several levels;
        /// for example, "Panel/Label" finds Label under the child Panel. A missing child or
        /// component gives null.
        /// </summary>
        private object GetPathObject(Component script, Type type, string path)
        {
            return script.transform.Find(path)?.GetComponent(type);
        }

        /// <summary>
        /// Sets one member from an explicit key. Unlike the attribute-driven Solve, it calls
        /// SetValue directly rather than SetField, so a type mismatch throws to the caller.
        /// </summary>
        public void Solve(object script, FieldInfo field, object key)
        {
            if (!environmentSolved) SolveEnvironment();
            field.SetValue(script, GetObject(key));
        }

        public void Solve(object script, PropertyInfo property, object key)
        {
            if (!environmentSolved) SolveEnvironment();
            property.SetValue(script, GetObject(key));
        }

        /// <summary>
        /// Read-only lookup by key. In the editor the library is rebuilt on every read, so changes
        /// to environment fields show up; in a player it is built once.
        /// </summary>
        public object this[object key]
        {
            get
            {
                if (Application.isEditor)
                {
                    SolveEnvironment();
                }

                if (!environmentSolved) SolveEnvironment();
                return GetObject(key);
            }
        }

        private static readonly Serilog.ILogger _logger = AppLogger.GetLogger<DependencyInjectionManager>();

        /// <summary>
        /// Public wrapper whose argument order differs from the private overload; it prepares the
        /// library the same way the indexer does.
        /// </summary>
        public object GetHierarchyObject(Component component, HierarchyInjectionDirection direction, Type objectType)
        {
            if (Application.isEditor)
            {
                SolveEnvironment();
            }

            if (!environmentSolved) SolveEnvironment();
            return GetHierarchyObject(component, objectType, direction);
        }

        /// <summary>
        /// Public wrapper with the path before the type, the reverse of the private overload.
        /// </summary>
        public object GetPathObject(Component component, string path, Type objectType)
        {
            if (Application.isEditor)
            {
                SolveEnvironment();
            }

            if (!environmentSolved) SolveEnvironment();
            return GetPathObject(component, objectType, path);
        }

        /// <summary>
        /// The key must not be null, since Dictionary.ContainsKey throws on a null key. A missing
        /// key and a stored null both return null, each with its own warning, so the log shows
        /// whether the environment lacks the member or left it unset.
        /// </summary>
        private object GetObject(object key)
        {
            if (!dependencyLibrary.ContainsKey(key))
            {
                _logger.Warning("DI-warning: " + key.ToString() + " does not exist in the environment");
                return null;
            }

            if (dependencyLibrary[key] == null)
            {
                _logger.Warning("DI-warning: " + key.ToString() + " value is set to null");
            }

            return dependencyLibrary[key];
        }
    }
}
