using UnityEngine;

namespace Studio2.Scripts.UI
{
    /// <summary>Binds a UI component to a member, named by <see cref="path"/>, of the nearest
    /// <see cref="ISerializedProperty"/> (the serialized one, or the first found upwards in the hierarchy).</summary>
    public abstract class UIPropertyBehaviourBase : MonoBehaviour, IPropertyBehaviour
    {
        public string path;
        public MonoBehaviour serializedPropertyObject;

        /// <summary>
        /// Without a serialized source, the nearest ISerializedProperty in the parents is used,
        /// including inactive ones. Resolution runs only when both a source and a path are set.
        /// </summary>
        protected virtual void Awake()
        {
            if (serializedPropertyObject == null)
                serializedPropertyObject = GetComponentInParent<ISerializedProperty>(true) as MonoBehaviour;
            if (serializedPropertyObject != null && !string.IsNullOrEmpty(path))
                ResolveObject();
        }

        protected abstract void ResolveObject();

        public string GetPath() => path;

        /// <summary>
        /// Null when the serialized object does not implement ISerializedProperty.
        /// </summary>
        public ISerializedProperty GetSerializedPropertyObject() => serializedPropertyObject as ISerializedProperty;

        public GameObject GetReferenceObject() => serializedPropertyObject != null ? serializedPropertyObject.gameObject : null;

        public GameObject GetGameObject() => gameObject;
    }
}
