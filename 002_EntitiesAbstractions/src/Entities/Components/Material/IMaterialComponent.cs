/*
 * Read-only view of a material: its name, whether its colours can change, diffuse and specular
 * colours, and per-texture-slot lookups of file path and render property.
 */
using EntityTypes.Texture;
using Color = EntityTypes.Color.Color;

namespace Entities.Components.Material {
    public interface IMaterialComponent {
        string name { get; }
        bool hasChangeableColors { get; }
        Color diffuseColor { get; }
        Color specularColor { get; }
        string TextureTypeToTexturePath(TextureType textureType);
        string TextureTypeToUrpRenderProperty(TextureType textureType);
    }
}
