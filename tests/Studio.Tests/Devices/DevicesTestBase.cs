using System;
using System.Threading.Tasks;
using Studio.Tests.Support;
using Stubs.DeviceService;
using UnityEngine;

namespace Studio.Tests.Devices
{
    /// <summary>The Studio canvas with its scene outliner (OutlinerTestBase) and entry prefabs
    /// and simulated devices connected to the device service for the test.</summary>
    public abstract class DevicesTestBase : SceneView.OutlinerTestBase, IDisposable
    {
        /// <summary>
        /// Created inactive, so components of prefabs parented here get no Awake or OnEnable.
        /// </summary>
        readonly GameObject assets = Inactive();
        /// <summary>
        /// DeviceService.Instance outlives each test, so every device connected here is
        /// disconnected in Dispose.
        /// </summary>
        readonly System.Collections.Generic.List<string> connected = new();

        static GameObject Inactive() { var a = new GameObject("assets"); a.SetActive(false); return a; }

        /// <summary>The runtime signed in (with a scene open if asked), listening for devices on USB as StudioRuntimeUnity starts it.</summary>
        protected async Task Start(bool openScene = false)
        {
            await (openScene ? OpenScene() : Boot());
            // Without a scene, the message box panel is created here so ErrorPopupPanel lookups
            // find one.
            if (!openScene) View.Create<Studio2.Scripts.UI.MessageBox.ErrorPopupPanel>();
            await Runtime.ReceiversManager.USBManager.StartListening();
        }

        /// <summary>An actor added to the open scene, paired to a suit on Wi-Fi and selected in the outliner.</summary>
        protected async Task<(Entities.Entity actor, SimulatedDevice suit)> PairedSelectedActor()
        {
            await Start(openScene: true);
            var actor = await ActiveScene.CreateDefaultAsset(global::GarmeDor.models.assets.RmpAssetType.Person);
            var suit = Connect(SimulatedDeviceKind.Suit, "Suit", usb: false);
            // Connecting adds one BodyCaptureComponent for the suit's id. Single fails if there is
            // none or more than one.
            var input = System.Linq.Enumerable.Single(ActiveScene.world.GetComponents<Entities.Components.LiveInput.BodyCaptureComponent>(), c => c.DeviceID == suit.DeviceId);
            Runtime.InputPairingManager.PairLiveInputWithActor(ActiveScene, actor.GetComponentInChildren<Entities.Components.NewtonComponent>(), input, true);
            Presenter.SelectSceneItem(actor);
            PlayerLoop.Tick();
            return (actor, suit);
        }

        /// <summary>An entry prefab: built with its references, kept under an inactive object so it never runs.</summary>
        protected T Prefab<T>(Action<T> wire = null) where T : Component
            => View.Create<T>(e => { e.transform.SetParent(assets.transform); wire?.Invoke(e); });

        /// <summary>Fills a prefab component's empty serialized references with children of its own (so each copy gets its own), as its prefab holds them.</summary>
        protected static T Fill<T>(T component) where T : Component
        {
            // Walks each type up to MonoBehaviour with DeclaredOnly, because reflection on the
            // derived type does not return a base class's private fields.
            for (var t = component.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && f.GetValue(component) == null
                        && (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType)))
                    {
                        // A RectTransform child, so it lays out as UI under the canvas.
                        var child = new GameObject(f.Name, typeof(RectTransform));
                        child.transform.SetParent(component.transform, false);
                        // A GameObject field gets the child itself; a component field gets a new
                        // component of the field's type on that child.
                        f.SetValue(component, f.FieldType == typeof(GameObject) ? child : child.AddComponent(f.FieldType));
                    }
            return component;
        }

        protected SimulatedDevice Connect(SimulatedDeviceKind kind, string name, bool usb = true, uint firmware = 0x01020300)
        {
            // The id is the kind plus a 32-digit GUID, so it is unique per test. OverWiFi is
            // always the opposite of usb.
            var device = new SimulatedDevice(kind, kind + "-" + Guid.NewGuid().ToString("N"), name, firmware, firmware) { OverUsb = usb, OverWiFi = !usb };
            connected.Add(device.DeviceId);
            DeviceService.Instance.Connect(device);
            return device;
        }

        /// <summary>Runs frames until what the user waits for shows (work the views started goes on in the background), or 5 s pass.</summary>
        protected static async Task<bool> Until(Func<bool> shown)
        {
            // 500 rounds of 10 ms plus a frame each. Shown is checked once more after the last
            // frame.
            for (int i = 0; i < 500 && !shown(); i++)
            {
                await Task.Delay(10);
                PlayerLoop.Tick();
            }
            return shown();
        }

        /// <summary>What the user is sent to in the browser (the stand-in prints each address opened) while the action runs.</summary>
        protected static string Browsed(Action action)
        {
            // Console.Out is process-wide, so it is restored in finally even when the action
            // throws.
            var was = Console.Out;
            var printed = new System.IO.StringWriter();
            Console.SetOut(printed);
            try { action(); }
            finally { Console.SetOut(was); }
            return printed.ToString();
        }

        public override void Dispose()
        {
            // Devices left on the shared service would appear in the next test's lists.
            foreach (var id in connected) DeviceService.Instance.Disconnect(id);
            base.Dispose();
            UnityEngine.Object.DestroyImmediate(assets);
        }
    }
}
