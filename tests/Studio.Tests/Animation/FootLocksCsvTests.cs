/*
 * Checks that NewtonComponent.CopyFootLocksCurves writes an imported foot-lock curve into an
 * action as the curve of the left foot analyzer's isLocked property, addressed through the actor's
 * AnimatableComponent path.
 */
using Entities;
using Entities.Animation.Actions;
using Entities.Animation.AnimXCurves;
using Entities.Animation.Layers;
using Entities.Components;
using Entities.Components.Animation;
using EntityTypes;
using EntityTypes.Animation;
using Xunit;

namespace Studio.Tests.Animation
{
    public class FootLocksCsvTests
    {
        [Fact]
        public void Imported_foot_locks_replace_the_left_foot_isLocked_curve_of_the_action()
        {
            var actor = new Entity("Actor");
            var newton = actor.AddComponent<NewtonComponent>();
            var animatable = actor.AddComponent<AnimatableComponent>();
            var foot = new Entity("LeftFoot");
            foot.SetParent(actor);
            actor.AddComponent<HumanoidComponent>().SetBoneEntity(HumanBodyBone.LeftFoot, foot);
            var action = new TimeAction();
            var imported = new FloatCurve();
            imported.AddKey(TimeLong.Seconds(0.5), true);
            imported.AddKey(TimeLong.Seconds(1.5), false);

            // Copying twice must still leave two keys (true at 0.5 s, false at 1.5 s), so the
            // import replaces the curve rather than adding to it.
            newton.CopyFootLocksCurves(action, true, false, imported, null);
            newton.CopyFootLocksCurves(action, true, false, imported, null);

            var path = animatable.GetPathForPropertyInComponent(newton.footGaitAnalyzerComponent.LeftFootAnalyzer, "isLocked").ToString();
            var curve = action.GetFCurve(BaseLayer.MAIN_TARGET, path);
            Assert.Equal(2, curve.keyCount);
            Assert.True(curve.GetKeyBoolValue(0) && !curve.GetKeyBoolValue(1));
            Assert.Equal(1.5f, curve.GetKeyTime(1).GetSeconds());
        }
    }
}
