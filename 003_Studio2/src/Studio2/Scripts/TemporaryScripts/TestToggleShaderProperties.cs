/*
 * Material tester for one renderer: it flips shader properties on the renderer's instanced
 * materials and moves the object between outline layers. Setup fills the material list once and
 * reads the current hands, face and ghost states back from the materials; the Set methods run it
 * on first use. Each Set method updates its flag and writes the matching value to every material,
 * and the hands and face setters also recompute the layer. The tester registers with
 * ShaderTestUIController in Awake, so the controller can drive all testers at once.
 */
using System.Collections.Generic;
using System.Linq;
using Studio2.CustomInspector;
using UnityEngine;

namespace Studio2.Scripts.TemporaryScripts
{
    public class TestToggleShaderProperties : MonoBehaviour
    {
        [SerializeField] private bool IsOutlineVisible;
        [SerializeField] private bool Zwrite;
        [SerializeField] private bool HandsOnly;
        [SerializeField] private bool FaceOnly;
        [SerializeField] private bool IsGhost;
        /// <summary>
        /// Filled only once: PopulateMaterials returns early as soon as the list holds any
        /// material.
        /// </summary>
        private List<Material> materials = new List<Material>();
        private bool isSetUp = false;
        private void Awake()
        {
            ShaderTestUIController.instance.AddToggleTester(this);
        }

        [Button]
        public void Setup()
        {
            PopulateMaterials();
            // Each material overwrites the flags, so with several materials the last one decides.
            // A value above 0.5 counts as on, and an alpha below 0.8 counts as ghosted.
            foreach (var material in materials)
            {
                var handsOnly = material.GetFloat("_EnableHandsOnlyMode");
                HandsOnly = handsOnly > 0.5f;
                
                var faceOnly = material.GetFloat("_EnableFaceOnlyMode");
                FaceOnly = faceOnly > 0.5f;

                var alpha = material.GetColor("_Color").a;
                IsGhost = alpha < 0.8f;
            }

            isSetUp = true;
        }

        [Button]
        public void ToggleZWriteBoolean()
        {
            // Writes only to materials already gathered; before Setup the list is empty and only
            // the flag flips.
            Zwrite = !Zwrite;
            foreach (var material in materials)
            {
                material.SetFloat("_ZWrite", Zwrite ? 1.0f : 0.0f);
            }
        }

        [Button]
        public void ToggleHandsOnly()
        {
            HandsOnly = !HandsOnly;
            SetHandsOnly(HandsOnly);
        }

        public void SetHandsOnly(bool state)
        {
            if (!isSetUp) Setup();

            HandsOnly = state;

            foreach (var material in materials)
            {
                material.SetFloat("_EnableHandsOnlyMode", state ? 1.0f : 0.0f);
            }

            UpdateLayer();
        }

        [Button]
        public void ToggleFaceOnly()
        {
            FaceOnly = !FaceOnly;
            SetFaceOnly(FaceOnly);
        }

        public void SetFaceOnly(bool state)
        {
            if (!isSetUp) Setup();

            FaceOnly = state;

            foreach (var material in materials)
            {
                material.SetFloat("_EnableFaceOnlyMode", state ? 1.0f : 0.0f);
            }

            UpdateLayer();
        }
        

        [Button]
        public void ToggleGhostOnly()
        {
            IsGhost = !IsGhost;
            SetGhostOnly(IsGhost);
        }
        
        public void SetGhostOnly(bool state)
        {
            if (!isSetUp) Setup();

            IsGhost = state;

            foreach (var material in materials)
            {
                var newColor = material.GetColor("_BaseColor");
                // Ghosting sets alpha to 0.5 and clearing restores 1.0, keeping the colour's RGB;
                // no layer change follows.
                newColor.a = state ? 0.5f : 1.0f;
                material.SetColor("_BaseColor", newColor);
            }
        }
        
        

        private void PopulateMaterials()
        {
            if (materials.Count > 0) return;

            var rend = GetComponent<Renderer>();
            materials = rend.materials.ToList();
        }

        [Button]
        public void ToggleOutline()
        {
            IsOutlineVisible = !IsOutlineVisible;
            UpdateLayer();
        }

        /// <summary>
        /// Without an outline the object sits on Default. With one, both hands and face pick
        /// OutlineHandsFace, HandsOnly alone picks OutlineHandsOnly, FaceOnly alone picks
        /// OutlineFace, and neither picks OutlineFull.
        /// </summary>
        private void UpdateLayer()
        {
            var layerIndex = LayerMask.NameToLayer("Default");
            if (IsOutlineVisible)
            {
                if (HandsOnly && FaceOnly) layerIndex = LayerMask.NameToLayer("OutlineHandsFace");
                else if (HandsOnly) layerIndex = LayerMask.NameToLayer("OutlineHandsOnly");
                else if (FaceOnly) layerIndex = LayerMask.NameToLayer("OutlineFace");
                else layerIndex = LayerMask.NameToLayer("OutlineFull");
            }

            gameObject.layer = layerIndex;
        }
    }
}
