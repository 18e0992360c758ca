/*
 * One interface whose implementers return a path string from GetPath.
 */
using UnityEngine;

namespace Studio2.Scripts.DependencyInjection
{
    public interface IChildPathInjectableAttribute
    {
        string GetPath();
    }
}
