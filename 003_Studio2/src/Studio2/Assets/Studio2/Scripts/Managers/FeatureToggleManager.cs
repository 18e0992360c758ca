using Studio2.Scripts.Utils.Conventions;
using Studio2.Scripts.XR;
using Jalvorix.Core.AttributesAndCustomDrawers.Scripts.AttributesAndDrawers.Core;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.DependencyInjection.TransientHierarchyInjection;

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
        NoSceneClipDurationLimitation = 32,
        EntityComponentGizmos
    }
}
