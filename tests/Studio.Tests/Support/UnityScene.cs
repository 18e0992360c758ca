using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Studio.Tests.Support
{
    /// <summary>Tests that drive the Unity stand-in share its static engine state, so they run one at a time.</summary>
    [CollectionDefinition("Unity", DisableParallelization = true)]
    public class UnityCollection { }

    /// <summary>
    /// Builds objects as their scene would: the component on a new object, its empty serialized references
    /// (Component, GameObject or ScriptableObject fields that are public or [SerializeField]) filled with fresh objects under it
    /// (a prefab with a template object), then Awake/OnEnable and, through one frame of the player loop, Start. Destroys what it made afterwards.
    /// </summary>
    [Collection("Unity")]
    public abstract class UnityScene : IDisposable
    {
        readonly List<GameObject> made = new List<GameObject>();

        protected T Create<T>(Action<T> wire = null) where T : Component
        {
            // The object starts inactive so Awake and OnEnable wait until the fields are filled
            // and wire has run.
            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            made.Add(go);
            go.SetActive(false);
            var c = Fill(go.AddComponent<T>());
            wire?.Invoke(c);
            // Activation runs Awake and OnEnable; the tick then runs Start.
            go.SetActive(true);
            PlayerLoop.Tick();
            return c;
        }

        /// <summary>A prefab (asset) of T: on a template object that never runs, its references filled as Create fills them.</summary>
        protected T Prefab<T>(Action<T> wire = null) where T : Component
        {
            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            made.Add(go);
            // Under the inactive templates object the prefab never runs, and Start is never ticked
            // for it.
            go.transform.SetParent(templates.transform, false);
            var c = Fill(go.AddComponent<T>());
            wire?.Invoke(c);
            return c;
        }

        static T Fill<T>(T c) where T : Component
        {
            // Each class level up to MonoBehaviour is read with DeclaredOnly, so private fields of
            // base classes are filled too.
            for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(c) == null && Fresh(f.FieldType, f.Name, c.gameObject) is object v)
                        f.SetValue(c, v);
            return c;
        }

        /// <summary>Prefabs are templates: kept under an inactive object, so they never run, as assets do not.</summary>
        static readonly GameObject templates = Inactive();
        static GameObject Inactive() { var t = new GameObject("templates"); t.SetActive(false); return t; }

        static object Fresh(Type type, string name, GameObject parent)
        {
            // ScriptableObjects are made directly, including those with non-public constructors;
            // other non-Unity types stay null.
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) return Activator.CreateInstance(type, true);
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) return null;
            var child = new GameObject(name, typeof(RectTransform));
            // Fields named like a prefab go under the templates so their objects never run; others
            // go under the owning object and are destroyed with it.
            child.transform.SetParent((name.Contains("prefab", StringComparison.OrdinalIgnoreCase) ? templates : parent).transform, false);
            if (type == typeof(GameObject)) return child;
            // An abstract field type gets the first concrete type from its own assembly; First
            // throws if there is none.
            var concrete = type.IsAbstract ? type.Assembly.GetTypes().First(x => type.IsAssignableFrom(x) && !x.IsAbstract && !x.ContainsGenericParameters) : type;
            return child.AddComponent(concrete);
        }

        /// <summary>Sets a serialized field, as the scene file would.</summary>
        protected static void Set(object target, string field, object value)
        {
            // Walks base classes because a private field lives only on the class declaring it.
            for (var t = target.GetType(); t != null; t = t.BaseType)
                if (t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f)
                {
                    f.SetValue(target, value);
                    return;
                }
            // A misspelt field name fails loudly rather than being ignored.
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>What the input module does on a click: down, up and click to the object's active handlers.</summary>
        protected static void Click(Component target, int clickCount = 1)
        {
            // Left button with the given click count; a count of 2 is what a double-click handler
            // sees.
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = clickCount };
            foreach (var h in Handlers<IPointerDownHandler>(target)) h.OnPointerDown(data);
            foreach (var h in Handlers<IPointerUpHandler>(target)) h.OnPointerUp(data);
            foreach (var h in Handlers<IPointerClickHandler>(target)) h.OnPointerClick(data);
        }

        /// <summary>The object's handlers of that kind that would receive the event: enabled and active.</summary>
        protected static IEnumerable<T> Handlers<T>(Component target)
            => target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled);

        public virtual void Dispose()
        {
            // Destroying each made object takes its filled children with it.
            foreach (var go in made) UnityEngine.Object.DestroyImmediate(go);
        }
    }
}
