using System.Collections.Generic;
using EntityTypes.Texture;
using Color = EntityTypes.Color.Color;

namespace Entities.Components.Material {
    /// <summary>A material of a mesh: colours and the texture files of its slots.</summary>
    public class MaterialComponent : EntityComponent, IMaterialComponent {
        private static readonly Dictionary<TextureType, string> s_urpProperties = new() {
            { TextureType.Diffuse, "_BaseMap" },
            { TextureType.Normal, "_BumpMap" },
            { TextureType.Specular, "_SpecGlossMap" },
            { TextureType.Emissive, "_EmissionMap" },
            { TextureType.Occlusion, "_OcclusionMap" },
        };

        private Dictionary<TextureType, string> _texturePaths = new();

        public string name { get; set; }
        public bool hasChangeableColors { get; set; } = true;
        public Color diffuseColor { get; set; } = new Color(1f, 1f, 1f);
        public Color specularColor { get; set; } = new Color(0f, 0f, 0f);

        public void SetTexturePath(TextureType textureType, string path) => _texturePaths[textureType] = path;

        /// <summary>The file of a slot's texture, or null when the slot has none.</summary>
        public string TextureTypeToTexturePath(TextureType textureType) => _texturePaths.TryGetValue(textureType, out var path) ? path : null;

        /// <summary>The URP shader property a slot's texture binds to.</summary>
        public string TextureTypeToUrpRenderProperty(TextureType textureType) => s_urpProperties[textureType];
    }
}
