namespace Entities.ExposedDetails {
    /// <summary>The kind of editor the details panel shows for an exposed detail.</summary>
    public enum ExposedPropertyType {
        Bool,
        Int,
        Float,
        String,
        Vector3,
        Quaternion,
        Color,
        Enum,
        Entity,
        ComponentReference,
        Container
    }
}
