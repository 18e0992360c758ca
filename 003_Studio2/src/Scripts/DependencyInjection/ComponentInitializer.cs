/*
 * Lazily finds the first loaded component of type TS and caches it. Unity's overloaded null check
 * makes a destroyed component count as null, so the next read searches again.
 */
using UnityEngine;

namespace Studio2.Scripts.DependencyInjection
{
    public class ComponentObjectInitializer<TS> : IScriptableObjectInitializer where TS : Component
    {
        private TS _scriptableObject;
        public object Scriptable
        {
            get
            {
                if (_scriptableObject == null)
                {
                    _scriptableObject = Object.FindObjectOfType<TS>();
                }

                return _scriptableObject;
            }
        }
    }
}
