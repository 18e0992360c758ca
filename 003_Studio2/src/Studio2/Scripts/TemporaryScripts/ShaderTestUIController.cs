/*
 * Test harness driven by inspector buttons: it loads the standalone scene, changes the selected
 * entity's visibility and mesh visibility, moves the main camera and flips shader modes on every
 * registered material tester. It exposes itself through a static instance set in Awake. Each
 * TestToggleShaderProperties registers there from its own Awake, so this controller has to awake
 * first. Each of the three shader-mode toggles keeps one flag and pushes the same value to every
 * tester, so all testers end in the same state even if they differed before.
 */
using System.Collections.Generic;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Helper.Enums;
using Studio2.CustomInspector;
using Studio2.Scripts.DependencyInjection.Shared;
using Studio2.Scripts.Views.Entities3DView;
using UnityEngine;

namespace Studio2.Scripts.TemporaryScripts
{
    public class ShaderTestUIController : MonoBehaviour
    {
        /// <summary>
        /// Set to whichever controller ran Awake last; testers call through it when they register.
        /// </summary>
        public static ShaderTestUIController instance;

        /// <summary>
        /// Starts at GLOVES_ONLY, so the first ToggleHandsOnly switches to HIDE_GLOVES.
        /// </summary>
        private MeshVisibilityState _meshVisibilityState = MeshVisibilityState.GLOVES_ONLY;
        private StudioStandaloneEnvironment _standaloneEnvironment;

        private readonly List<TestToggleShaderProperties> _toggles = new();
        private bool _isHandsOnly;
        private bool _isGhost;
        private bool _isFaceOnly;
        private void Awake()
        {
            instance = this;
            _standaloneEnvironment = FindObjectOfType<StudioStandaloneEnvironment>();
        }

        public void AddToggleTester(TestToggleShaderProperties testToggleShaderProperties)
        {
            _toggles.Add(testToggleShaderProperties);
        }

        [Button]
        public void LoadScene()
        {
            _standaloneEnvironment.FireOnSceneLoaded();
        }

        [Button]
        public void SetVisibilityShown()
        {
            TrySetSelectedEntityVisibilityState(EntityVisibilityState.SHOWN);
        }

        [Button]
        public void SetVisibilityGhosted()
        {
            TrySetSelectedEntityVisibilityState(EntityVisibilityState.GHOSTED);
        }

        [Button]
        public void SetVisibilityHidden()
        {
            TrySetSelectedEntityVisibilityState(EntityVisibilityState.HIDDEN);
        }

        [Button]
        public void SetCameraFollow()
        {
            ScenePresenter.instance.RequestCameraFollowSelectedItem();
        }

        [Button]
        public void SetCameraFace()
        {
            Camera.main.transform.position = new Vector3(0.0f,2.25f,0.93f);
            Camera.main.transform.localRotation = Quaternion.Euler(21.0f,180.0f,0.0f);
        }
        
         
        [Button]
        public void ToggleSelectedFace()
        {
            // Only the third output of the selection is used; its face flag is set to the opposite
            // of its current value.
            if (ScenePresenter.instance.TryGetSelectedActor(out var _, out _, out var newton, out _))
            {
                newton.SetShowNewtonFace(!newton.GetShowNewtonFace());
            }
        }
        [Button]
        public void ToggleHandsOnly()
        {
            _meshVisibilityState = _meshVisibilityState == MeshVisibilityState.GLOVES_ONLY
                ? MeshVisibilityState.HIDE_GLOVES
                : MeshVisibilityState.GLOVES_ONLY;
            
            // The mode flips even with nothing selected, so the next press with a selection
            // applies the opposite state.
            if (ScenePresenter.instance.TryGetSelectedEntity(out var entity))
            {
                SetMeshVisibilityState(entity,_meshVisibilityState);
            }
        }
        
        [Button]
        public void ToggleHandsShaderMode()
        {
            _isHandsOnly = !_isHandsOnly;
            foreach (var t in _toggles)
            {
                t.SetHandsOnly(_isHandsOnly);
            }
        }

        [Button] 
        public void ToggleFaceShaderMode()
        {
            _isFaceOnly = !_isFaceOnly;
            foreach (var t in _toggles)
            {
                t.SetFaceOnly(_isFaceOnly);
            }
        }
        
        
        [Button] 
        public void ToggleGhostShaderMode()
        {
            _isGhost = !_isGhost;
            foreach (var t in _toggles)
            {
                t.SetGhostOnly(_isGhost);
            }
        }
        
        
        /// <summary>
        /// Returns false and changes nothing when nothing is selected; the button methods ignore
        /// the result.
        /// </summary>
        private bool TrySetSelectedEntityVisibilityState(EntityVisibilityState state)
        {
            if (ScenePresenter.instance.TryGetSelectedEntity(out var entity))
            {
                SetEntityVisibilityState(entity, state);
                return true;
            }
            return false;
        }
        
        private void SetEntityVisibilityState(Entities.Entity entity, EntityVisibilityState state)
        {
            var visualizer = EntityVisualizer.Instance;
            VisualizedEntity visualizedEntity = visualizer.FindVisualizedEntity(entity);
            // Only the visibility part changes; the current mesh visibility is passed back in so
            // it is kept.
            visualizedEntity.SetVisibilityOverride(state, visualizedEntity.GetMeshVisibilityState());
        }
        public void SetMeshVisibilityState(Entities.Entity entity, MeshVisibilityState state)
        {
            var visualizer = EntityVisualizer.Instance;
            VisualizedEntity visualizedEntity = visualizer.FindVisualizedEntity(entity);
            // Mirror of SetEntityVisibilityState: the current visibility state is passed back in
            // and only the mesh visibility changes.
            visualizedEntity.SetVisibilityOverride(visualizedEntity.GetVisibilityState(), state);
        }
    }
}
