/*
 * Empty MonoBehaviour base whose subclasses' attributed members DependencyInjectionManager reads
 * as injectable values.
 */
using UnityEngine;

namespace Studio2.Scripts.DependencyInjection
{
    public abstract class DependencyEnvironment : MonoBehaviour
    {
    }
}
