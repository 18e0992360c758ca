/*
 * Extension methods that bind a ChangeHandle<float> to one CoilProComponent property, with the
 * scene as its command stack, so each slider drag becomes one undoable change at commit.
 */
using Entities.Components.LiveInput;

namespace StudioRuntimes.TransformHandles
{
    /// <summary>The scene's handles for the Coil Pro's values the views edit with sliders.</summary>
    public static class StudioSceneHandles
    {
        public static IFloatChangeHandle RequestHandleForCoilProHeightChange(this IStudioScene scene, CoilProComponent coilPro) =>
            new ChangeHandle<float>(scene, () => coilPro.CustomHeight, v => coilPro.CustomHeight = v);

        public static IFloatChangeHandle RequestHandleForCoilProResidualVolumeThresholdChange(this IStudioScene scene, CoilProComponent coilPro) =>
            new ChangeHandle<float>(scene, () => coilPro.ResidualVolumeThreshold, v => coilPro.ResidualVolumeThreshold = v);
    }
}
