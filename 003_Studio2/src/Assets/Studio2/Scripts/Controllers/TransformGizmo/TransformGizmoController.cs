/*
 * Keeps an on-screen transform gizmo aligned with the selected scene item and turns gizmo drags
 * into transform edits sent to ScenePresenter. Awake subscribes to scene load, selection,
 * controller-state and calibration events, and a scene load caches the three gizmo objects and
 * starts listening for viewport changes. A selection change swaps the handle-event subscriptions
 * to the new item and calls SetGizmos, which sets visibility, rebinds the drag listeners and then
 * runs UpdateGizmos to place, orient and size the gizmo. While the user drags,
 * ApplyOffsetPosition, ApplyOffsetRotate and ApplyOffsetScale send ChangeTransform with false, and
 * the end-drag handler sends the handle's current value again with true. All handlers share the
 * selected item, its TransformComponent and the calibration hide flag.
 */
using System;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Components;
using EntityTypes.Enums;
using Studio2.Scripts.Events;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.Entities3DView;
using Studio2.Scripts.Views.FreeForm;
using StudioRuntimes;
using UnityEngine;

namespace Studio2.Scripts.Controllers.TransformGizmo
{
	public class TransformGizmoController : InjectableMonoBehaviour
	{
		[SerializeField]
		private TransformGizmoBehaviour transformGizmoBehaviour;

		/// <summary>
		/// Gizmo scale per unit of camera distance, used by UpdateGizmoScale.
		/// </summary>
		[SerializeField]
		private float _scaleReferenceSize = 1.0f;

		private Camera _gizmoCamera;

		private GameObject _translateGizmo;
		private GameObject _rotateGizmo;
		private GameObject _scaleGizmo;

		private IHasTransformHandles _currentTransformItem;
		private TransformComponent _currentTransformComponent;
		
		/// <summary>
		/// True while calibration is in progress; it hides the gizmo whatever the selection or
		/// mode.
		/// </summary>
		private bool _forceHideGizmos;

		/// <summary>
		/// Read live from the shared UI config on each access, so mode changes apply without
		/// caching.
		/// </summary>
		private TransformControllerSpace _transformControllerSpace => StudioUIManager.config.transformControllerSpace.Value;
		private Studio2.Scripts.Controllers.TransformGizmo.TransformControllerState _transformControllerState => StudioUIManager.config.transformControllerState.Value;

		/// <summary>
		/// These fall back to the type's default when nothing is selected or the item has no
		/// Transform.
		/// </summary>
		private UIEntityTransform _positionHandle => _currentTransformItem?.Transform?.Position ?? default;
		private UIEntityTransform _rotationHandle => _currentTransformItem?.Transform?.Rotation ?? default;
		private UIEntityTransform _scaleHandle => _currentTransformItem?.Transform?.Scale ?? default;
		
		/// <summary>
		/// The gizmo shows only with an item that exposes handles, an entity carrying a
		/// TransformComponent, no calibration running, and a mode other than Select.
		/// </summary>
		private bool _showGizmos => _currentTransformItem != null
		                            && _currentTransformComponent != null
		                            && !_forceHideGizmos
		                            && _transformControllerState != Studio2.Scripts.Controllers.TransformGizmo.TransformControllerState.Select;

		protected override void Awake()
		{
			base.Awake();
			
			ScenePresenter.instance.onSceneLoaded += ScenePresenter_onSceneLoaded;
			ScenePresenter.instance.onSelectedSceneItemChanged += ScenePresenter_onSelectedSceneItemChanged;
			
			StudioUIManager.config.transformControllerState.onValueChanged += TransformControllerState_onValueChanged;
			
			StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged += IsCalibrationInProgress_onValueChanged;
		}

		private void OnDestroy()
		{
			ScenePresenter.instance.onSceneLoaded -= ScenePresenter_onSceneLoaded;
			ScenePresenter.instance.onSelectedSceneItemChanged -= ScenePresenter_onSelectedSceneItemChanged;
			
			StudioUIManager.config.transformControllerState.onValueChanged -= TransformControllerState_onValueChanged;
			
			StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged -= IsCalibrationInProgress_onValueChanged;
		}

		/// <summary>
		/// A null scene signals that no scene is loaded, so the viewport subscription is dropped.
		/// </summary>
		private void ScenePresenter_onSceneLoaded(object sender, IStudioScene e)
		{
			if (e != null)
			{
				ViewPortEvents.OnViewPortChanged += OnViewPortChanged;
				
				// The gizmo object references are re-read on each load, before UpdateGizmos needs
				// them.
				transformGizmoBehaviour = transformGizmoBehaviour.GetComponent<TransformGizmoBehaviour>();
				_translateGizmo = transformGizmoBehaviour.TranslateGizmo;
				_rotateGizmo = transformGizmoBehaviour.RotateGizmo;
				_scaleGizmo = transformGizmoBehaviour.ScaleGizmo;
				
				UpdateGizmos();
			}
			else
			{
				ViewPortEvents.OnViewPortChanged -= OnViewPortChanged;
			}
		}

		private void ScenePresenter_onSelectedSceneItemChanged(object sender, SelectedSceneItemChangedEventArgs args)
		{
			// Unsubscribe from the previous item first, or its transform events would keep driving
			// the gizmo after the selection moves on.
			if (_currentTransformItem != null)
			{
				_currentTransformItem.Transform.onTransformHandleSet -= TransformHandles_onTransformHandleSet;
				_currentTransformItem.Transform.onTransformValuesUpdated -= TransformHandles_onTransformValuesUpdated;
			}
			
			_currentTransformItem = args.NewSelectedItem as IHasTransformHandles;
			// The component is null when nothing is selected or the entity has no
			// TransformComponent, which hides the gizmo through _showGizmos.
			_currentTransformComponent = args.NewSelectedEntity != null
				? args.NewSelectedEntity.TryGetComponent(out TransformComponent component) ? component : null
				: null;
			
			if (_currentTransformItem != null)
			{
				_currentTransformItem.Transform.onTransformHandleSet += TransformHandles_onTransformHandleSet;
				_currentTransformItem.Transform.onTransformValuesUpdated += TransformHandles_onTransformValuesUpdated;
			}
			
			SetGizmos();
		}

		private void TransformHandles_onTransformHandleSet(object sender, TransformType e) => SetGizmos();
		private void TransformHandles_onTransformValuesUpdated(object sender, EventArgs e) => UpdateGizmos();

		private void IsCalibrationInProgress_onValueChanged(object sender, bool isCalibrating)
		{
			_forceHideGizmos = isCalibrating;
			SetGizmos();
		}

		private void TransformControllerState_onValueChanged(object sender, Studio2.Scripts.Controllers.TransformGizmo.TransformControllerState e) => SetGizmos();

		private void OnViewPortChanged(object sender, CameraNavigationOperationType e)
		{
			if (!_showGizmos)
				return;
			
			UpdateGizmoScale();
		}

		/// <summary>
		/// Visibility is set before the early work so a hidden gizmo is turned off even when
		/// nothing else runs.
		/// </summary>
		private void SetGizmos()
		{
			transformGizmoBehaviour.SetShowGizmos(_showGizmos);
			// Removing the listeners before adding them keeps repeated SetGizmos calls from
			// binding a handler twice.
			ClearGizmoBindings();
			
			if (_showGizmos)
			{
				SetupGizmoBindings();
				UpdateGizmos();
			}
		}

		private void UpdateGizmos()
		{
			if (!_showGizmos)
				return;
			
			// Runs before the gizmo objects are toggled, so the translate gizmo knows which axes
			// the position handle allows.
			transformGizmoBehaviour.SetAllowedTranslateAxes(_positionHandle);

			ToggleGizmoGameObjects();
			UpdateGizmoPosition();
			UpdateGizmoRotation();
			UpdateGizmoScale();
		}

		private void ToggleGizmoGameObjects()
		{
			// The gizmo camera is found once, on first use, and Init runs with it only then;
			// UpdateGizmoScale depends on this having happened.
			if (_gizmoCamera == null)
			{
				_gizmoCamera = FindObjectOfType<GizmoCameraBehaviour>().GetComponent<Camera>();
				transformGizmoBehaviour.Init(_gizmoCamera);
			}

			// Each gizmo is active when its handle is available and the mode is its own or
			// FreeForm; in Rotate mode, for example, only the rotate gizmo can show.
			if (_translateGizmo != null)
			{
				_translateGizmo.SetActive(_positionHandle.IsAvailable && (_transformControllerState == Studio2.Scripts.Controllers.TransformGizmo.TransformControllerState.Position || _transformControllerState == Studio2.Scripts.Controllers.TransformGizmo.TransformControllerState.FreeForm));
			}
			
			if (_rotateGizmo != null)
			{
				_rotateGizmo.SetActive(_rotationHandle.IsAvailable && (_transformControllerState == Studio2.Scripts.Controllers.TransformGizmo.TransformControllerState.Rotate || _transformControllerState == Studio2.Scripts.Controllers.TransformGizmo.TransformControllerState.FreeForm));
			}
			
			if (_scaleGizmo != null)
			{
				_scaleGizmo.SetActive(_scaleHandle.IsAvailable && (_transformControllerState == Studio2.Scripts.Controllers.TransformGizmo.TransformControllerState.Scale || _transformControllerState == Studio2.Scripts.Controllers.TransformGizmo.TransformControllerState.FreeForm));
			}
		}

		private void UpdateGizmoPosition()
		{
			if (_currentTransformItem == null)
				return;
			
			// Placement is skipped unless the handle reports the Position type.
			if (_positionHandle.Type != TransformType.Position)
				return;
			
			transformGizmoBehaviour.transform.position = EntityHelper.ConvertToUnity(_positionHandle.GetValue());
			// Asks the runtime to sync physics transforms on the next update after the gizmo has
			// moved.
			StudioRuntimeUnity.RequestPhysicsSyncTransformsInNextUpdate();
		}

		private void UpdateGizmoRotation()
		{
			if (_currentTransformItem == null)
				return;
			
			if (_rotationHandle.Type != TransformType.Rotation)
				return;
			
			transformGizmoBehaviour.transform.rotation = EntityHelper.ConvertToUnityEuler(_rotationHandle.GetValue());
			StudioRuntimeUnity.RequestPhysicsSyncTransformsInNextUpdate();
		}
		
		private void UpdateGizmoScale()
		{
			if (_currentTransformItem == null)
				return;

			// Scale grows with distance from the gizmo camera, so under a perspective camera the
			// gizmo keeps about the same size on screen: with a reference size of 1 and a distance
			// of 10, localScale becomes (10, 10, 10).
			var distanceToCamera = Vector3.Distance(_gizmoCamera.transform.position, transformGizmoBehaviour.transform.position);
			var newSize = _scaleReferenceSize * distanceToCamera;
			var scale = Vector3.one * newSize;
			
			transformGizmoBehaviour.transform.localScale = scale;
			StudioRuntimeUnity.RequestPhysicsSyncTransformsInNextUpdate();
		}

		private void SetupGizmoBindings()
		{
			transformGizmoBehaviour.gizmoTranslateEvent.AddListener(ApplyOffsetPosition);
			transformGizmoBehaviour.gizmoRotateEvent.AddListener(ApplyOffsetRotate);
			transformGizmoBehaviour.gizmoScaleEvent.AddListener(ApplyOffsetScale);
			transformGizmoBehaviour.gizmoEndDragEvent.AddListener(EndTransformCommand);
		}

		/// <summary>
		/// The action name's prefix selects the handle, so TRANSLATE_XY and TRANSLATE_XYZ both
		/// commit the position handle; the handle's current value is sent again with true, after
		/// the drag steps sent false.
		/// </summary>
		private void EndTransformCommand(Vector3 offset, TransformGizmoActionAxis.TransformGizmoActionAxisEnum axisEnum)
		{
			var axisEnumString = axisEnum.ToString();
			if (axisEnumString.StartsWith("TRANSLATE"))
			{
				ScenePresenter.instance.ChangeTransform(_positionHandle, _positionHandle.GetValue(), true);
			}
			else if (axisEnumString.StartsWith("ROTATE"))
			{
				ScenePresenter.instance.ChangeTransform(_rotationHandle, _rotationHandle.GetValue(), true);
			}
			else if (axisEnumString.StartsWith("SCALE"))
			{
				ScenePresenter.instance.ChangeTransform(_scaleHandle, _scaleHandle.GetValue(), true);
			}
		}

		private void ClearGizmoBindings()
		{
			transformGizmoBehaviour.gizmoTranslateEvent.RemoveListener(ApplyOffsetPosition);
			transformGizmoBehaviour.gizmoRotateEvent.RemoveListener(ApplyOffsetRotate);
			transformGizmoBehaviour.gizmoScaleEvent.RemoveListener(ApplyOffsetScale);
			transformGizmoBehaviour.gizmoEndDragEvent.RemoveListener(EndTransformCommand);
		}

		/// <summary>
		/// The delta is projected onto the entity's local axes, or onto the world axes in World
		/// space, so the move follows only the dragged axis or plane.
		/// </summary>
		private void ApplyOffsetPosition(Vector3 delta, TransformGizmoActionAxis.TransformGizmoActionAxisEnum actionAxis)
		{
			var rotation = EntityHelper.ConvertToUnity(_currentTransformComponent.rotation);
			// In World space, identity rotation makes the axis vectors the world axes.
			if (_transformControllerSpace == TransformControllerSpace.World)
				rotation = Quaternion.identity;

			var upVector = rotation * Vector3.up;
			var rightVector = rotation * Vector3.right;
			var forwardVector = rotation * Vector3.forward;
			
			var newPosition = EntityHelper.ConvertToUnity(_positionHandle.GetValue());
			// In World space, TRANSLATE_X with delta (2, 3, 0) adds (2, 0, 0); a plane case adds
			// two projections, and TRANSLATE_XYZ adds the full delta.
			switch (actionAxis)
			{
				case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_X:
					newPosition += Vector3.Project(delta, rightVector);
					break;
				case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_Y:
					newPosition += Vector3.Project(delta, upVector);
					break;
				case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_Z:
					newPosition += Vector3.Project(delta, forwardVector);
					break;
				case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_XY:
					newPosition += Vector3.Project(delta, rightVector);
					newPosition += Vector3.Project(delta, upVector);
					break;
				case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_XZ:
					newPosition += Vector3.Project(delta, rightVector);
					newPosition += Vector3.Project(delta, forwardVector);
					break;
				case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_YZ:
					newPosition += Vector3.Project(delta, upVector);
					newPosition += Vector3.Project(delta, forwardVector);
					break;
				case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.TRANSLATE_XYZ:
					newPosition += delta;
					break;
			}

			ScenePresenter.instance.ChangeTransform(_positionHandle, EntityHelper.ConvertToEntity(newPosition), false);
		}

		/// <summary>
		/// The gizmo itself is turned about its own axis by delta degrees, then the same
		/// world-space turn is applied on top of the entity's current rotation.
		/// </summary>
		private void ApplyOffsetRotate(float delta, TransformGizmoActionAxis.TransformGizmoActionAxisEnum actionAxis)
		{
			var rotation = EntityHelper.ConvertToUnity(_currentTransformComponent.rotation);
			var axis = Vector3.zero;
			
			switch (actionAxis)
			{
				case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.ROTATE_X:
					transformGizmoBehaviour.transform.RotateAround(transformGizmoBehaviour.transform.position, transformGizmoBehaviour.transform.right, delta);
					// The axis is read after RotateAround, but turning about an axis leaves that
					// axis unchanged, so it matches the one used for the turn.
					axis = transformGizmoBehaviour.transform.right;
					break;
				case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.ROTATE_Y:
					transformGizmoBehaviour.transform.RotateAround(transformGizmoBehaviour.transform.position, transformGizmoBehaviour.transform.up, delta);
					axis = transformGizmoBehaviour.transform.up;
					break;
				case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.ROTATE_Z:
					transformGizmoBehaviour.transform.RotateAround(transformGizmoBehaviour.transform.position, transformGizmoBehaviour.transform.forward, delta);
					axis = transformGizmoBehaviour.transform.forward;
					break;
				case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.ROTATE_XYZ:
					// Free rotation turns about the gizmo camera's view direction.
					transformGizmoBehaviour.transform.RotateAround(transformGizmoBehaviour.transform.position, _gizmoCamera.transform.forward, delta);
					axis = _gizmoCamera.transform.forward;
					break;
			}
			
			// Left-multiplying applies the turn in world space after the existing rotation.
			var newRotation = Quaternion.AngleAxis(delta, axis) * rotation;
			ScenePresenter.instance.ChangeTransform(_rotationHandle, EntityHelper.ConvertToEntityEuler(newRotation), false);
		}
		
		/// <summary>
		/// Scaling is relative to the current scale, so equal drags change a larger object by a
		/// larger amount.
		/// </summary>
		private void ApplyOffsetScale(Vector3 delta, TransformGizmoActionAxis.TransformGizmoActionAxisEnum actionAxis)
		{
			var localScale = EntityHelper.ConvertToUnity(_scaleHandle.GetValue());
			Vector3 scale;
			
			switch (actionAxis)
			{
				// Uniform scaling adds delta.x plus delta.y of the current scale to each
				// component: (1, 2, 1) with delta.x 0.1 and delta.y 0.05 becomes (1.15, 2.3,
				// 1.15).
				case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.SCALE_XYZ:
					scale = localScale * delta.x;
					scale += localScale * delta.y;
					localScale += scale;
					break;
				case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.SCALE_X:
					scale = localScale;
					// Only the drag component along the entity's right direction counts: with
					// scale.x 2 and a projection of 0.5, x becomes 3.
					scale.x += (localScale.x * Vector3.Dot(delta, EntityHelper.ConvertToUnity(_currentTransformComponent.right).normalized));
					localScale = scale;
					break;
				case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.SCALE_Y:
					scale = localScale;
					scale.y += (localScale.y * Vector3.Dot(delta, EntityHelper.ConvertToUnity(_currentTransformComponent.up).normalized));
					localScale = scale;
					break;
				case TransformGizmoActionAxis.TransformGizmoActionAxisEnum.SCALE_Z:
					scale = localScale;
					scale.z += (localScale.z * Vector3.Dot(delta, EntityHelper.ConvertToUnity(_currentTransformComponent.forward).normalized));
					localScale = scale;
					break;
			}

			// An action axis not matched above leaves the scale unchanged, and that unchanged
			// value is still sent.
			ScenePresenter.instance.ChangeTransform(_scaleHandle, EntityHelper.ConvertToEntity(localScale), false);
		}
	}
}
