/*
 * FBX file versions; FbxWriter passes the number to Initialize.
 */
namespace EntitiesExporters.FbxSdkWrapper {
    public enum FbxFileVersion {
        FBX_2014 = 7400,
        FBX_2016 = 7500,
        FBX_2020 = 7700,
    }
}
