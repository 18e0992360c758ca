/*
 * Shows a private serialized field marked with StudioInject, which is filled from the
 * VAR_MAIN_WORLD entry when the inherited sealed Awake runs.
 */
using UnityEngine;

namespace Studio2.Scripts.DependencyInjection.Shared
{
    public class StudioInjectionExampleBehaviour : InjectableMonoBehaviour
    {
        [SerializeField,StudioInject(key: StudioInjectionKey.VAR_MAIN_WORLD), Tooltip("Private variable")] private EventVariable<Entities.Persistence.World> world;
    }
}
