namespace EntityTypes.Enums {
    /// <summary>What a root entity is, from the components it holds (see EntityTypeHelper).</summary>
    public enum EntityType {
        Generic = 0,
        Actor = 1,
        ACTOR = Actor,
        Character = 2,
        CHARACTER = Character,
        Ghost = 3,
        CoilPro = 4,
        NewtonCoilPro = 5,
        PhysicalActor = 6,
        LiveStream = 7,
        Zone = 8,
        Folder = 9
    }
}
