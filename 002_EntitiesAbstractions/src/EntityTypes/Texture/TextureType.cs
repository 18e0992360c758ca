namespace EntityTypes.Texture {
    /// <summary>The texture slots of a material.</summary>
    public enum TextureType {
        Diffuse,
        Normal,
        Specular,
        Emissive,
        Occlusion
    }
}
