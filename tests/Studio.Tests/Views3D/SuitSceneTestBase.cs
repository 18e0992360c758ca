/*
 * Gives tests an open scene with an actor paired to a simulated suit. Before the scene opens, it
 * swaps the runtime's static profiler property for a fresh profiler manager and creates the user
 * rating panel. SuitActor opens the scene, adds a person, connects the suit and pairs its body
 * capture input with the actor. Dispose disconnects the suit and puts back the profiler that was
 * there when the test began.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Entities.Components;
using Entities.Components.LiveInput;
using GarmeDor.models.assets;
using Studio.Tests.SceneView;
using Stubs.DeviceService;

namespace Studio.Tests.Views3D
{
    /// <summary>An open scene with an actor paired to a suit, the user rating panel, and the runtime's profiler that measures the frame rate while recording.</summary>
    public abstract class SuitSceneTestBase : OutlinerTestBase, IDisposable
    {
        static readonly System.Reflection.PropertyInfo Profiler = typeof(StudioRuntimeUnity).GetProperty(nameof(StudioRuntimeUnity.jalvorixProfiler));
        /// <summary>
        /// The profiler in place when the test instance was built, read through the static property
        /// and restored in Dispose.
        /// </summary>
        readonly object profiler = Profiler.GetValue(null);
        SimulatedDevice suit;

        protected override void BeforeSceneOpens()
        {
            base.BeforeSceneOpens();
            Profiler.SetValue(null, View.Create<DorvaTix.JalvorixProfilerManager>());
            View.Create<Assets.Studio2.Scripts.Views.UserRatingView.UserRatingPanel>();
        }

        protected async Task<Entities.Entity> SuitActor()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            // A fresh GUID in the id lets the lookup below find exactly one body capture component
            // for this suit.
            suit = new SimulatedDevice(SimulatedDeviceKind.Suit, "suit-" + Guid.NewGuid().ToString("N"), "Suit", 0x01020300, 0x01020300) { OverWiFi = true };
            DeviceService.Instance.Connect(suit);
            var input = ActiveScene.world.GetComponents<BodyCaptureComponent>().Single(c => c.DeviceID == suit.DeviceId);
            Runtime.InputPairingManager.PairLiveInputWithActor(ActiveScene, actor.GetComponentInChildren<NewtonComponent>(), input, true);
            // One tick after pairing lets the scene process it before the actor is returned.
            UnityEngine.PlayerLoop.Tick();
            return actor;
        }

        public override void Dispose()
        {
            // suit stays null when a test never called SuitActor.
            if (suit != null) DeviceService.Instance.Disconnect(suit.DeviceId);
            Profiler.SetValue(null, profiler);
            base.Dispose();
        }
    }
}
