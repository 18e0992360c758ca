namespace EntitiesExporters.Export {
    public enum ExportFormats {
        FBX = 0,
        BVH = 1,
        GLTF = 2,
        CSV = 3,
    }
}
