// Stands in for UnityEngine's renderer side (Shader, Material, MaterialPropertyBlock, ComputeShader,
// ComputeBuffer, Camera, Renderer, MeshRenderer, SkinnedMeshRenderer, Graphics): each holds the values
// set on it and draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Named float, colour, vector and texture properties, as a material or a property block holds them.</summary>
    public class PropertySheet
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetInt(string name, int value) => values[name] = value;
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public void SetTexture(string name, Texture value) => values[name] = value;
        /// <summary>
        /// A value set with SetInt is boxed as an int, so GetFloat returns 0 for it. Unity stores
        /// SetInt as a float that GetFloat reads back.
        /// </summary>
        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0;
        public Color GetColor(string name) => values.TryGetValue(name, out var v) && v is Color c ? c : default;
        public Vector4 GetVector(string name) => values.TryGetValue(name, out var v) && v is Vector4 c ? c : default;
    }

    /// <summary>A shader asset, known by its name.</summary>
    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here. Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly PropertySheet sheet = new PropertySheet();
        public Material(Shader shader) => this.shader = shader;
        public Material(Material source) { shader = source.shader; foreach (var p in source.sheet.values) sheet.values[p.Key] = p.Value; }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        /// <summary>The main colour property, "_Color".</summary>
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetFloat(string name, float value) => sheet.SetFloat(name, value);
        public void SetColor(string name, Color value) => sheet.SetColor(name, value);
        public void SetVector(string name, Vector4 value) => sheet.SetVector(name, value);
        public void SetTexture(string name, Texture value) => sheet.SetTexture(name, value);
        public float GetFloat(string name) => sheet.GetFloat(name);
        public Color GetColor(string name) => sheet.GetColor(name);
        public Vector4 GetVector(string name) => sheet.GetVector(name);
    }

    public sealed class MaterialPropertyBlock : PropertySheet
    {
        public void Clear() => values.Clear();
    }

    public sealed class ComputeBuffer : IDisposable
    {
        public ComputeBuffer(int count, int stride) { }
        internal Array data;
        public void SetData(Array data) => this.data = data;
        public void Release() => data = null;
        public void Dispose() => Release();
    }

    public class ComputeShader : Object
    {
        readonly List<string> kernels = new List<string>();
        internal readonly PropertySheet values = new PropertySheet();
        /// <summary>
        /// Any name is added as a new kernel. Unity throws for a kernel the shader does not have.
        /// </summary>
        public int FindKernel(string name)
        {
            if (!kernels.Contains(name)) kernels.Add(name);
            return kernels.IndexOf(name);
        }
        public void SetFloat(string name, float value) => values.SetFloat(name, value);
        public void SetInt(string name, int value) => values.SetInt(name, value);
        public void SetBool(string name, bool value) => values.SetInt(name, value ? 1 : 0);
        public void SetVector(string name, Vector4 value) => values.SetVector(name, value);
        public void SetTexture(int kernel, string name, Texture value) => values.SetTexture(name, value);
        public void SetBuffer(int kernel, string name, ComputeBuffer buffer) => values.values[name] = buffer;
        /// <summary>No GPU here: the kernel does not run.</summary>
        public void Dispatch(int kernel, int x, int y, int z) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Only the size is copied, no pixels. Unity copies the texel data.
        /// </summary>
        public static void CopyTexture(Texture src, Texture dst) { dst.width = src.width; dst.height = src.height; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material[] materials { get; set; } = Array.Empty<Material>();
        /// <summary>
        /// Unity's material and materials getters instantiate copies for this renderer. Here they
        /// return the assigned Material objects, so changes reach every renderer that shares them.
        /// </summary>
        public Material material { get => materials.Length > 0 ? materials[0] : null; set => materials = new[] { value }; }
        MaterialPropertyBlock block;
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties;
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (block != null) foreach (var p in block.values) dest.values[p.Key] = p.Value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = Array.Empty<Transform>();
        public Transform rootBone { get; set; }
        public Bounds localBounds { get; set; }
        readonly Dictionary<int, float> blendShapeWeights = new Dictionary<int, float>();
        public void SetBlendShapeWeight(int index, float value) => blendShapeWeights[index] = value;
    }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => System.Linq.Enumerable.FirstOrDefault(FindObjectsOfType<Camera>(), c => c.enabled && c.tag == "MainCamera");
        public RenderTexture targetTexture { get; set; }
        public float fieldOfView { get; set; } = 60;
        public float aspect { get; set; } = 16f / 9f;
        public Matrix4x4 projectionMatrix { get; set; }
        public void ResetProjectionMatrix() => projectionMatrix = default;

        /// <summary>Perspective projection through the camera's transform onto the Screen's pixels; z is the depth.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2) * v.z;
            return new Vector3((v.x / (h * aspect) + 1) / 2 * Screen.width, (v.y / h + 1) / 2 * Screen.height, v.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float t = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            var d = new Vector3((pos.x / Screen.width * 2 - 1) * t * aspect, (pos.y / Screen.height * 2 - 1) * t, 1);
            return new Ray(transform.position, transform.rotation * d);
        }
        /// <summary>Nothing is drawn.</summary>
        public void Render() { }
    }
}
