/*
 * Gives MonoBehaviours a virtual Awake hook in two parallel hierarchies. The injectable subclasses
 * seal Awake, so subclasses cannot override it, and it asks the scene's DependencyInjectionManager
 * to fill their marked members.
 */
using UnityEngine;

namespace Studio2.Scripts.DependencyInjection
{
    public abstract class SealedMonoBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }
    }

    public abstract class SerializedSealedMonoBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }
    }

    public class SerializedMonoBehaviour : SerializedSealedMonoBehaviour
    {
    }
    
    public class InjectableMonoBehaviour : SealedMonoBehaviour
    {
        protected sealed override void Awake()
        {
            // A DependencyInjectionManager must already be loaded when this Awake runs; if
            // FindObjectOfType returns null, this line throws.
            FindObjectOfType<DependencyInjectionManager>().Solve(this);
        }
    }

    public class SerializedInjectableMonoBehaviour : SerializedSealedMonoBehaviour
    {
        protected sealed override void Awake()
        {
            FindObjectOfType<DependencyInjectionManager>().Solve(this);
        }
    }
}
