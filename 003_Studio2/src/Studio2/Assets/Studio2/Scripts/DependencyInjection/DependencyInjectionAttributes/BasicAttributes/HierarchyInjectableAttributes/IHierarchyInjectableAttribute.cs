using Jalvorix.Core.AttributesAndCustomDrawers.Scripts.AttributesAndDrawers.Core;
using Studio2.Scripts.DependencyInjection.InjectionManager;
using Studio2.Scripts.Utils;
using Studio2.Scripts.Utils.Conventions;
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
