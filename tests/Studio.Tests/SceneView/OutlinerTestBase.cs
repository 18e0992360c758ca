using System.Collections.Generic;
using System.Linq;
using DorvaTix;
using Entities;
using Entities.Animation.ClipPlayer;
using Entities.Components;
using Entities.Components.LiveInput;
using EntityTypes;
using Stubs.DeviceService;
using Xunit;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutliner.Instancers;
using Studio.Tests.Support;
using StudioRuntimes.Utilities;
using Assets.Studio2.Scripts.UI.Elements;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts;
using Studio2.Scripts.Views.ContextMenuView;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio.Tests.SceneView
{
    /// <summary>The scene outliner as the Studio canvas holds it: its seven section instancers, each with its entry prefab, over the scene presenter.</summary>
    public abstract class OutlinerTestBase : SceneTestBase, System.IDisposable
    {
        protected SceneOutlinerView Outliner;
        protected ContextMenuPanel Menu;
        protected ConfirmationDialogPanel Confirmation;
        /// <summary>
        /// Keyed by element type; the outliner gets this dictionary as its instancers.
        /// </summary>
        protected readonly SerializedDictionary<SceneElementType, SceneOutlinerInstancer> Sections = new();
        /// <summary>
        /// Holds every entry prefab inactive; destroyed in Dispose.
        /// </summary>
        readonly GameObject assets = Inactive();
        /// <summary>
        /// The profiler is set through reflection and cleared in Dispose.
        /// </summary>
        static readonly System.Reflection.PropertyInfo Profiler = typeof(StudioRuntimeUnity).GetProperty(nameof(StudioRuntimeUnity.jalvorixProfiler));
        /// <summary>
        /// The manager in place before the test, restored in Dispose.
        /// </summary>
        readonly Studio2.Scripts.Managers.IStudioMixPanelTrackingManager tracking = StudioRuntimeUnity.mixPanelTrackingManager;

        /// <summary>The analytics the start sets up, its dummy here.</summary>
        protected OutlinerTestBase() => StudioRuntimeUnity.mixPanelTrackingManager = new Assets.Studio2.Scripts.Managers.Dummy.StudioMixPanelTrackingManagerDummy();

        /// <summary>The analytics manager the program starts instead of the dummy (before the scene opens), with the events it sends.</summary>
        protected static StudioRuntimes.Mixpanel.MixpanelEventProcessor TrackEvents()
        {
            // Events are stored under a fresh temporary directory for each call.
            var events = new StudioRuntimes.Mixpanel.MixpanelEventProcessor(System.IO.Directory.CreateTempSubdirectory().FullName);
            (StudioRuntimeUnity.mixpanelEventPublisher, StudioRuntimeUnity.mixPanelTrackingManager) = (events, new Studio2.Scripts.Managers.StudioMixPanelTrackingManager("test"));
            return events;
        }

        static GameObject Inactive() { var a = new GameObject("assets"); a.SetActive(false); return a; }

        /// <summary>An entry prefab: built with its references, kept under an inactive object so it never runs.</summary>
        T Prefab<T>(System.Action<T> wire = null) where T : Component
            => View.Create<T>(e => { e.transform.SetParent(assets.transform); wire?.Invoke(e); });

        /// <summary>
        /// One instancer per section. The prefab defaults to a fresh entry prefab. Only an
        /// instancer with a SceneOutlinerRootClipLogic child gets a drop zone.
        /// </summary>
        void Section<TInstancer, TEntry>(SceneElementType type, GameObject prefab = null) where TInstancer : SceneOutlinerInstancer where TEntry : SceneOutlinerEntry
            => Sections[type] = View.Create<TInstancer>(i =>
            {
                Scene.Set(i, "prefabSource", prefab ?? Prefab<TEntry>().gameObject);
                if (i.GetComponentInChildren<SceneOutlinerRootClipLogic>(true) is { } dropZone) // the clips section's drop zone, with its receiver of clips
                    Scene.Set(dropZone, "dragAndDropReceiver", Takes(dropZone.gameObject.AddComponent<DragAndDropReceiverUI>()));
            });

        /// <summary>
        /// The receiver accepts clips only.
        /// </summary>
        static DragAndDropReceiverUI Takes(DragAndDropReceiverUI receiver) { receiver.SetReceiverValidTypes(DragAndDropObjectType.CLIP); return receiver; }

        protected override void BeforeSceneOpens()
        {
            // The drag manager comes from the open scene, so it must be there before the outliner
            // is built.
            var dragAndDrop = Object.FindObjectOfType<DragAndDropManager>(); // its highlighter and picked-object prefabs, as the canvas holds them
            var highlight = dragAndDrop.GetReceiverHighlighterPrefab().AddComponent<UnityEngine.UI.Image>();
            dragAndDrop.gameObject.AddComponent<UnityEngine.UI.CanvasScaler>();
            Scene.Set(Scene.Get<GameObject>(dragAndDrop, "pickedObjectIndicatorPrefab").AddComponent<DragAndDropFollowMouseBehaviour>(), "image", highlight);
            Menu = View.Create<ContextMenuPanel>(p => Scene.Set(p.GetComponentInChildren<ContextMenuViewManager>(true), "prefabSource", Prefab<ContextMenuViewEntry>(
                e => Scene.Set(e.GetComponentInChildren<ShortcutKeysManager>(true), "prefabSource", Prefab<KeyEntry>().gameObject)).gameObject));
            Confirmation = View.Create<ConfirmationDialogPanel>();
            View.Create<Assets.Studio2.Scripts.Views.UserRatingView.UserRatingPanel>();
            Profiler.SetValue(null, View.Create<JalvorixProfilerManager>());
            StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Scene); // the header's scene tab
            // One clip prefab serves the clips section and every folder's nested list, so a moved
            // clip shows the same row either way.
            var clip = Prefab<SceneOutlinerClipEntry>().gameObject;
            Section<SceneOutlinerInstancerActor, SceneOutlinerActorEntry>(SceneElementType.Actor);
            Section<SceneOutlinerInstancerCharacter, SceneOutlinerCharacterEntry>(SceneElementType.Character);
            Section<SceneOutlinerInstancerLiveInput, SceneOutlinerLiveInputEntry>(SceneElementType.LiveInput);
            Section<SceneOutlinerInstancerCoilPro, SceneOutlinerGlobalPositionDeviceEntry>(SceneElementType.CoilPro);
            Section<SceneOutlinerInstancerGenericEntities, SceneOutlinerGenericEntityEntry>(SceneElementType.Generic);
            Section<SceneOutlinerInstancerClip, SceneOutlinerClipEntry>(SceneElementType.Clip, clip);
            Section<SceneOutlinerInstancerClipFolder, SceneOutlinerClipFolderEntry>(SceneElementType.ClipFolder, Prefab<SceneOutlinerClipFolderEntry>(
                f =>
                {
                    Scene.Set(f.GetComponentInChildren<SceneOutlinerInstancerClip>(true), "prefabSource", clip);
                    // A folder row takes dropped clips like the root drop zone.
                    Takes(Scene.Get<DragAndDropReceiverUI>(f, "dragAndDropReceiver"));
                }).gameObject);
            // Built last, so the outliner gets all seven sections at once.
            Outliner = View.Create<SceneOutlinerView>(v => Scene.Set(v, "_entryInstancers", Sections));
        }

        /// <summary>Closes the open scene and opens it again from its local copy.</summary>
        protected async Task Reopen()
        {
            // The ids are read before the unload drops the scene.
            var (team, project, scene) = (ActiveScene.teamId, ActiveScene.projectId, ActiveScene.sceneId);
            Runtime.UnloadScene(scene);
            ActiveScene = await Runtime.OpenScene(team, project, scene, null, false, false);
            PlayerLoop.Tick();
        }

        /// <summary>Right-clicks the row and picks the menu's item at that path of titles.</summary>
        protected void Choose(SceneOutlinerEntry row, params string[] path)
        {
            // A right click on the row's menu hook opens the context menu.
            Scene.Get<RightClickContextMenu>(row, "contextMenu").OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right });
            var items = Menu.MenuItems.ToList();
            // Every title but the last names a submenu; a one-title path skips the loop. Single
            // throws if a title is missing or repeated, and an empty path throws at path[^1].
            foreach (var title in path[..^1]) items = items.Single(i => i.Title == title).subOptions.ToList();
            var item = items.Single(i => i.Title == path[^1]);
            if (item.IsAvailable) item.Action(); // a greyed-out item takes no click
            PlayerLoop.Tick();
        }

        /// <summary>Runs frames until the condition holds (work the program awaits finishes on its own time), for at most five seconds.</summary>
        protected static async Task Until(System.Func<bool> condition)
        {
            // 500 rounds of 10 ms is five seconds. After that it returns without failing, so the
            // caller's assertions report what went wrong.
            for (var i = 0; i < 500 && !condition(); i++) { await Task.Delay(10); PlayerLoop.Tick(); }
        }

        readonly List<SimulatedDevice> devices = new();

        /// <summary>Switches a simulated device on near the computer; it goes off again after the test.</summary>
        protected SimulatedDevice Connect(SimulatedDeviceKind kind, string name)
        {
            // The kind plus a 32-digit hex GUID gives each device its own id.
            var device = new SimulatedDevice(kind, kind + "-" + System.Guid.NewGuid().ToString("N"), name, 0x01020300, 0x01020300) { OverWiFi = true };
            DeviceService.Instance.Connect(device);
            // Kept so Dispose can disconnect it.
            devices.Add(device);
            PlayerLoop.Tick();
            return device;
        }

        /// <summary>Pairs a new suit with the actor and records a take (two seconds unless told), as the record and stop buttons do.</summary>
        protected async Task<IClipPlayer> RecordTake(Entity actor, string name = "Take 1", int seconds = 2)
        {
            var suit = Connect(SimulatedDeviceKind.Suit, "Suit " + name);
            // The capture component is found by the suit's device id, so each take pairs its own
            // suit.
            Presenter.PairLiveInputWithActor(actor.GetComponent<NewtonComponent>(), ActiveScene.world.GetComponents<BodyCaptureComponent>().Single(c => c.DeviceID == suit.DeviceId));
            Assert.True(await Presenter.RequestRecord(TimeLong.zero, name));
            var guid = await Presenter.RequestStopRecord(new TimeLong(seconds, 1f), null, false);
            PlayerLoop.Tick();
            // The stop call returns the new clip's guid, which picks it out of the scene's clips.
            return ActiveScene.world.animation.sceneAnimationClips.Single(c => c.guid == guid);
        }

        /// <summary>The rows a section shows.</summary>
        protected T[] Rows<T>(SceneElementType type) where T : SceneOutlinerEntry => Sections[type].GetComponentsInChildren<T>().Where(e => e.value != null).ToArray();

        /// <summary>Clicks the row's rename field, types the name over its text and presses Enter; the field's end of edit goes to the row, as the entry prefab wires it.</summary>
        protected static void TypeName(SceneOutlinerEntry row, string name)
        {
            var field = Scene.Get<TMPro.TMP_InputField>(row, "renameInputField");
            // Removed again after typing, so a later TypeName on the same row does not call
            // RequestRename twice.
            field.onEndEdit.AddListener(row.RequestRename);
            Click(field);
            // One backspace for each character already there clears the field, for example six for
            // "Take 1". "\n" presses Enter and ends the edit.
            UnityEngine.Input.TypeText(new string('\b', field.text.Length) + name + "\n");
            PlayerLoop.Tick();
            field.onEndEdit.RemoveListener(row.RequestRename);
        }

        /// <summary>Drags the row by its sender and drops it on the receiver, the pointer over it (null: over no receiver), as the input module's drag events go through the DragAndDropManager.</summary>
        protected static void Drag(SceneOutlinerEntry row, DragAndDropReceiverUI onto)
        {
            var data = new PointerEventData(EventSystem.current);
            var sender = Scene.Get<DragAndDropSender>(row, "dragAndDropSender");
            sender.OnBeginDrag(data);
            PlayerLoop.Tick();
            // The pointer enters the receiver before the drag ends, so the manager sees where the
            // drop lands. A null receiver skips this.
            onto?.OnPointerEnter(data);
            sender.OnEndDrag(data);
            PlayerLoop.Tick();
        }

        /// <summary>
        /// A subclass of UnityScene, so this class's static helpers can reach its Click.
        /// </summary>
        sealed class Input : UnityScene { public static void Tap(Component c) => Click(c); }

        /// <summary>A left click on the control, as the input module gives it.</summary>
        protected static void Click(Component target) => Input.Tap(target);

        public override void Dispose()
        {
            // Each device this test connected is switched off.
            foreach (var device in devices) DeviceService.Instance.Disconnect(device.DeviceId);
            base.Dispose();
            // After the base class disposes, the prefab holder goes. The saved analytics manager
            // is then restored, and the event publisher and profiler are cleared.
            Object.DestroyImmediate(assets);
            (StudioRuntimeUnity.mixPanelTrackingManager, StudioRuntimeUnity.mixpanelEventPublisher) = (tracking, null);
            Profiler.SetValue(null, null);
        }
    }
}
