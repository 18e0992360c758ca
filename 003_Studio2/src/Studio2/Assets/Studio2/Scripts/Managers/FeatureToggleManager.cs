/*
 * Numbered identifiers for development features. Numbering starts at 1, and the values 7, 11, 20,
 * 25 and 28 to 31 are skipped.
 */
using Studio2.Scripts.DependencyInjection;

namespace Studio2.Scripts.Managers
{
    public enum DevelopmentFeatureItemsEnum
    {
        UsbDeviceFunctions = 1,
        CoilProResidualVolumeDrawType,
        Characterize,
        ConvertToTeamAsset,
        RetargetBake,
        HiddenSceneOptions,
        /// <summary>
        /// The explicit 8 skips 7, and implicit members continue from here, so CreateAssetCamera is
        /// 9 and CreateAssetProp is 10.
        /// </summary>
        CreateAssetLight=8,
        CreateAssetCamera,
        CreateAssetProp,
        GraphPanel = 12,
        TeamLibraryAssets,
        HideEntitiesHierarchy,
        DebugPanel,
        LiveInputDebugInfo,
        FreeformTranslateGizmo,
        RotateGizmo,
        TransformSpaceSelection,
        SceneViewLibrariesSelector = 21,
        SceneCollaborators,
        SceneHistory,
        GltfExport,
        AssetCount = 26,
        BuildVersionOverlay,
        /// <summary>
        /// Jumps to 32, so EntityComponentGizmos is 33.
        /// </summary>
        NoSceneClipDurationLimitation = 32,
        EntityComponentGizmos
    }
}
