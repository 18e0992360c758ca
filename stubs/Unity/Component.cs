// Stands in for UnityEngine.Component and UnityEngine.Behaviour: a part of a GameObject, and the
// lifecycle messages (Awake, OnEnable, Start, OnDisable, OnDestroy) Unity sends to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => gameObject.GetComponentInChildren(type);
        public Component GetComponentInParent(Type type) => gameObject.GetComponentInParent(type);

        internal virtual bool Runs => true;

        /// <summary>The object became active in the hierarchy: Awake once, then OnEnable.</summary>
        internal void Activate()
        {
            if (destroyed) return; // a destroyed object's components never run again
            if (!awoken) { awoken = true; Send("Awake"); if (destroyed || !gameObject.activeInHierarchy) return; }
            if (Runs) { PlayerLoop.Register(this); Send("OnEnable"); }
        }

        internal void Deactivate()
        {
            if (Runs && awoken) { PlayerLoop.Unregister(this); Send("OnDisable"); }
        }

        internal void Destroyed()
        {
            if (this is MonoBehaviour m) PlayerLoop.StopCoroutines(m);
            if (awoken) Send("OnDestroy");
            destroyed = true;
        }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls the most derived parameterless method of that name, whatever its access, as Unity's messages do.</summary>
        internal object Send(string message, params object[] args)
        {
            var type = GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                var parameters = Array.ConvertAll(args, a => a.GetType());
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                messages[(type, message)] = method;
            }
            try { return method?.Invoke(this, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        /// <summary>Sends a message to every behaviour of every active object, as Unity does for application events.</summary>
        internal static void Broadcast(string message, params object[] args)
        {
            foreach (var go in GameObject.all.ToArray())
                if (go.activeInHierarchy)
                    foreach (var c in go.components.ToArray())
                        if (c is MonoBehaviour && c.awoken) c.Send(message, args);
        }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (value == enabledValue) return;
                if (!gameObject.activeInHierarchy) { enabledValue = value; return; }
                if (value) { enabledValue = true; Activate(); }
                else { Deactivate(); enabledValue = false; }
            }
        }
        /// <summary>
        /// Unity has no such member; this changes the flag without sending OnEnable or OnDisable.
        /// </summary>
        internal void SetEnabledQuietly(bool value) => enabledValue = value;
        public bool isActiveAndEnabled => enabledValue && gameObject.activeInHierarchy;
        internal override bool Runs => enabledValue;
    }
}
