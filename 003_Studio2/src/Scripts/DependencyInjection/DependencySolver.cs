/*
 * Static entry point that finds a DependencyInjectionManager in the loaded scenes on first use,
 * caches it and forwards solve and lookup calls to it. Unity's overloaded null check makes a
 * destroyed manager count as missing, so the next call searches again. With no manager, the
 * forwarding calls written with ?. do nothing and the getters return null.
 */
using System;
using System.Reflection;

using UnityEngine;

using Object = UnityEngine.Object;

namespace Studio2.Scripts.DependencyInjection
{
    public static class DependencySolver
    {
        private static DependencyInjectionManager manager;

        private static DependencyInjectionManager TheManager
        {
            get
            {
                if (manager == null)
                {
                    manager = Object.FindObjectOfType<DependencyInjectionManager>();
                }

                return manager;
            }
        }

        public static void Solve(object script, bool debug = false)
        {
            TheManager?.Solve(script, debug);
        }

        public static void Solve(object owner, FieldInfo field, object key)
        {
            TheManager?.Solve(owner, field, key);
        }

        public static void Solve(object owner, PropertyInfo property, object key)
        {
            TheManager.Solve(owner, property, key);
        }

        public static object GetObject(object key)
        {
            return TheManager?[key];
        }

        /// <summary>
        /// True when a manager can be found; callers can check it before relying on Solve or
        /// GetObject to have any effect.
        /// </summary>
        public static bool IsReady => TheManager != null;

        public static object GetHierarchyObject(Component component, HierarchyInjectionDirection direction,
            Type objectType)
        {
            return TheManager?.GetHierarchyObject(component, direction, objectType);
        }

        public static object GetPathObject(Component component, string path, Type objectType)
        {
            return TheManager?.GetPathObject(component, path, objectType);
        }
    }
}
