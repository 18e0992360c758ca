/*
 * Pairs an actor profile with a left and a right glove, both assigned to one coil, and walks the
 * calibration gate through its states. It reports NotPaired before any gloves are paired.
 * Calibration is allowed once both gloves have a found signal and a low residual and the coil is
 * live. A 0.5 limit against gloves one unit out gives TooFar, and a poor residual on one glove
 * gives BadSignalQuality.
 */
using System.Numerics;
using Entities;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Persistence;
using Entities.Pipeline;
using Xunit;

namespace Studio.Tests.EntityModel
{
    public class CoilProTests
    {
        [Fact]
        public void Coil_Pro_calibration_waits_for_live_gloves_in_range_with_a_good_signal()
        {
            var world = new World();
            var newton = EntityFactory.CreateEntityWithActorProfile().GetComponent<NewtonComponent>();
            var coil = new Entity("Coil").AddComponent<CoilProComponent>();
            world.AddEntityAsRoot(newton.entity);
            world.AddEntityAsRoot(coil.entity);
            // No gloves are paired yet, so the state is NotPaired.
            Assert.False(newton.IsCoilProCalibrationAllowed(out _, out var state));
            Assert.Equal(CoilCalibrationState.NotPaired, state);

            foreach (var right in new[] { false, true })
            {
                var glove = new Entity("Glove").AddComponent<SmartglovesComponent>();
                world.AddEntityAsRoot(glove.entity);
                glove.IsRight = right;
                glove.AssignCoilPro(coil);
                glove.CoilSignalStatus = CoilSignalStatus.SignalFound;
                glove.CoilResidual = 0.05f;
                // Each arm sensor sits one unit along X, which the distance limit below is
                // measured against.
                glove.SetArmSensorPose(new Vector3(1f, 0, 0), Quaternion.Identity);
                newton.Pair(glove);
            }
            coil.IsLive = true;
            Assert.True(newton.IsCoilProCalibrationAllowed(out _, out state));
            Assert.True(CoilProHelper.IsCoilProConnected(newton, out var connected) && connected == coil);

            string reason = null;
            // The 0.5 limit is below the gloves' one-unit offset, so the state is TooFar.
            Assert.False(newton.IsCoilProCalibrationAllowed(ref reason, ref state, 0.5f, CoilResidualQuality.Stable));
            Assert.Equal(CoilCalibrationState.TooFar, state);
            // A residual of 0.6 rates as Poor, which blocks calibration even with the default
            // limits.
            newton.GetPairedSmartgloveLeft().device.CoilResidual = 0.6f;
            Assert.Equal(CoilResidualQuality.Poor, CoilProHelper.GetCoilSignalQuality(newton.GetPairedSmartgloveLeft().device));
            Assert.False(newton.IsCoilProCalibrationAllowed(out reason, out state));
            Assert.Equal(CoilCalibrationState.BadSignalQuality, state);
        }
    }
}
