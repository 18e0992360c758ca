/*
 * An enum of three injection directions (self, child, parent) and an interface that reports one of
 * them.
 */
using UnityEngine;

namespace Studio2.Scripts.DependencyInjection
{
    public enum HierarchyInjectionDirection
    {
        SELF,
        CHILD,
        PARENT
    }
    
    public interface IHierarchyInjectableAttribute
    {
        HierarchyInjectionDirection GetDirection();
    }
}
