/*
 * An empty MonoBehaviour component that declares no fields or methods.
 */
using UnityEngine;

namespace Studio2.Scripts.Controllers.TransformGizmo
{
	public class DebugEntitiesInSingleThread : MonoBehaviour
	{
	}
}
