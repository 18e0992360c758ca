using System;
using UnityEngine;

namespace Studio2.Scripts.DependencyInjection
{
    /// <summary>
    /// Subclasses supply the key the environment member is stored under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public abstract class DependencyTargetAttribute : PropertyAttribute
    {
        public abstract object KeyObject { get; }
    }
}
