using System.Linq;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Studio.Tests.Support;
using StudioRuntimes.Utilities;
using UnityEngine;

namespace Studio.Tests.SceneView
{
    /// <summary>The scene outliner as the Studio canvas holds it: its seven section instancers, each with its entry prefab, over the scene presenter.</summary>
    public abstract class OutlinerTestBase : SceneTestBase
    {
        protected SceneOutlinerView Outliner;
        protected readonly SerializedDictionary<SceneElementType, SceneOutlinerInstancer> Sections = new();
        readonly GameObject assets = Inactive();

        static GameObject Inactive() { var a = new GameObject("assets"); a.SetActive(false); return a; }

        /// <summary>An entry prefab: built with its references, kept under an inactive object so it never runs.</summary>
        T Prefab<T>(System.Action<T> wire = null) where T : Component
            => View.Create<T>(e => { e.transform.SetParent(assets.transform); wire?.Invoke(e); });

        void Section<TInstancer, TEntry>(SceneElementType type, GameObject prefab = null) where TInstancer : SceneOutlinerInstancer where TEntry : SceneOutlinerEntry
            => Sections[type] = View.Create<TInstancer>(i => Scene.Set(i, "prefabSource", prefab ?? Prefab<TEntry>().gameObject));

        protected override void BeforeSceneOpens()
        {
            var clip = Prefab<SceneOutlinerClipEntry>().gameObject;
            Section<SceneOutlinerInstancerActor, SceneOutlinerActorEntry>(SceneElementType.Actor);
            Section<SceneOutlinerInstancerCharacter, SceneOutlinerCharacterEntry>(SceneElementType.Character);
            Section<SceneOutlinerInstancerLiveInput, SceneOutlinerLiveInputEntry>(SceneElementType.LiveInput);
            Section<SceneOutlinerInstancerCoilPro, SceneOutlinerGlobalPositionDeviceEntry>(SceneElementType.CoilPro);
            Section<SceneOutlinerInstancerGenericEntities, SceneOutlinerGenericEntityEntry>(SceneElementType.Generic);
            Section<SceneOutlinerInstancerClip, SceneOutlinerClipEntry>(SceneElementType.Clip, clip);
            Section<SceneOutlinerInstancerClipFolder, SceneOutlinerClipFolderEntry>(SceneElementType.ClipFolder, Prefab<SceneOutlinerClipFolderEntry>(
                f => Scene.Set(f.GetComponentInChildren<SceneOutlinerInstancerClip>(true), "prefabSource", clip)).gameObject);
            Outliner = View.Create<SceneOutlinerView>(v => Scene.Set(v, "_entryInstancers", Sections));
        }

        /// <summary>The rows a section shows.</summary>
        protected T[] Rows<T>(SceneElementType type) where T : SceneOutlinerEntry => Sections[type].GetComponentsInChildren<T>().Where(e => e.value != null).ToArray();

        sealed class Input : UnityScene { public static void Tap(Component c) => Click(c); }

        /// <summary>A left click on the control, as the input module gives it.</summary>
        protected static void Click(Component target) => Input.Tap(target);

        public new void Dispose()
        {
            base.Dispose();
            Object.DestroyImmediate(assets);
        }
    }
}
