/*
 * Picks position, rotation or scale; uppercase names are aliases.
 */
namespace EntityTypes.Enums {
    public enum TransformType {
        Position = 0,
        POSITION = Position,
        Rotation = 1,
        ROTATION = Rotation,
        Scale = 2,
        SCALE = Scale
    }
}
