/*
 * Lets callers reach a UI property element's path, its serialized property object and the
 * GameObjects behind it.
 */
using UnityEngine;

namespace Studio2.Scripts.UI
{
	public interface IPropertyBehaviour
	{
		string             GetPath();
		ISerializedProperty GetSerializedPropertyObject();
		GameObject         GetReferenceObject();
		GameObject GetGameObject();
	}
}
