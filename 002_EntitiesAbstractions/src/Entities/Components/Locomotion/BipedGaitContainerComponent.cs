using EntityTypes.Animation;

namespace Entities.Components.Locomotion {
    /// <summary>The gait of a biped: the analyzers of its two feet, on the foot bones of its humanoid.</summary>
    public class BipedGaitContainerComponent : EntityComponent {
        public BipedGaitFootAnalyzerComponent LeftFootAnalyzer => GetFootAnalyzer(HumanBodyBone.LeftFoot);
        public BipedGaitFootAnalyzerComponent RightFootAnalyzer => GetFootAnalyzer(HumanBodyBone.RightFoot);

        /// <summary>The analyzer of a foot bone, added to it the first time it is asked for; null without that bone.</summary>
        private BipedGaitFootAnalyzerComponent GetFootAnalyzer(HumanBodyBone bone) =>
            entity?.GetComponentInChildren<HumanoidComponent>()?.GetBoneEntity(bone)?.AddComponentIfNotExist<BipedGaitFootAnalyzerComponent>();
    }
}
