using Studio2.Scripts.DependencyInjection;
using UnityEngine;

/// <summary>
/// This is the base class to be used for entities which necessitate dependency injection. By inheriting from this class you still gain access to Serializable MonoBehaviour
/// functionality.
/// </summary>
public abstract class SerializedSealedMonoBehaviour : SerializedMonoBehaviour
{
}
