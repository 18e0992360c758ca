/*
 * FBX output encoding choices: binary or ASCII text.
 */
namespace EntitiesExporters.FbxSdkWrapper {
    public enum FbxFileFormat {
        Binary = 0,
        Ascii = 1,
    }
}
