/*
 * Builds the graph panel's curve list from hand-made templates and drives its key and handle
 * controls with synthetic pointer events. It then checks that each edit lands in the FloatCurve
 * itself and in the key entry shown for it. GraphOf runs after OpenScene and before any pointer
 * event. It sets the static UIScaler and turns key visibility on, then runs two frames so the
 * graph and its key entries exist. Each test ends by clearing the static UIScaler.instance and
 * destroying the template root.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.GraphView;
using Assets.Studio2.Scripts.Views.GraphView.UI;
using Entities.Abstractions.Generics;
using Entities.Animation.AnimXCurves;
using EntityTypes;
using Studio.Scripts.Jalvorix.UI;
using Studio.Tests.Support;
using Studio2.Scripts.Views.GraphView.ComputeShaders;
using Studio2.Scripts.Views.GraphView.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class GraphCurveEditTests : SceneTestBase
    {
        /// <summary>The graph panel's curve list as its prefabs hold it: a graph per curve, each with its drawer and key manager
        /// (a 100 x 100 key area over the default 0-10 s, -2..2 view).</summary>
        (GraphElementsManager graphs, GameObject assets) GraphOf(FloatCurve curve)
        {
            View.Create<UIScaler>().scaleFactor.Value = 1f;
            StudioUIManager.config.isGraphKeysVisible.Value = true; // keys shown
            // The templates sit under an inactive root, so they are not live in the scene; the
            // managers get them only as prefab sources to clone.
            var assets = new GameObject("assets");
            assets.SetActive(false);
            var key = new GameObject("key", typeof(RectTransform));
            key.transform.SetParent(assets.transform);
            // Fills the key template's ui field before any clone of it is made.
            Scene.Set(key.AddComponent<GraphKeyEntry>(), "ui", new GraphKeyEntry.UI());
            key.AddComponent<GraphKeyDragController>();
            // The out handle is a child of the key, so a handle found later reaches its key
            // through GetComponentInParent.
            new GameObject("outHandle", typeof(RectTransform), typeof(GraphKeyTangent)).transform.SetParent(key.transform);
            var graph = new GameObject("graph", typeof(RectTransform));
            graph.transform.SetParent(assets.transform);
            var entry = graph.AddComponent<GraphInterfaceEntry>();
            var drawer = new GameObject("drawer", typeof(RectTransform), typeof(RawImage)).AddComponent<GraphCurvesDrawer>();
            var keys = new GameObject("keys", typeof(RectTransform));
            ((RectTransform)keys.transform).sizeDelta = new Vector2(100, 100);
            var manager = keys.AddComponent<GraphKeysManager>();
            Scene.Set(manager, "prefabSource", key);
            foreach (var child in new[] { drawer.gameObject, keys }) child.transform.SetParent(graph.transform);
            Scene.Set(entry, "graphCurvesDrawer", drawer);
            Scene.Set(entry, "graphKeyContainer", keys);
            Scene.Set(entry, "graphKeysManager", manager);
            // The elements manager builds its graphs from this template for the containers set as
            // its data source below.
            var graphs = View.Create<GraphElementsManager>(m => Scene.Set(m, "prefabSource", graph));
            var container = new TimeCurveContainer(curve, "localPosition.x");
            container.visible.Value = true;
            graphs.SetDataSource(new EventList<TimeCurveContainer> { container });
            // Two frames let the graph and its key entries be built before GraphOf returns them.
            PlayerLoop.RunFrames(2);
            return (graphs, assets);
        }

        [Fact]
        public async Task Dragging_a_selected_key_moves_it_in_the_curve_and_delete_takes_it_out_of_the_curve()
        {
            await OpenScene();
            var curve = new FloatCurve("localPosition.x");
            curve.AddKey(new TimeLong(1.0), 0f);
            curve.AddKey(new TimeLong(4.0), 1f);
            var (graphs, assets) = GraphOf(curve);
            // Picks the entry of the key at 4 s, the only one with value 1.
            var key = graphs.GetComponentsInChildren<GraphKeyEntry>().Single(k => k.value.keyInfo.value == 1f);
            var drag = key.GetComponent<GraphKeyDragController>();
            // (50, 87.5) on the key area is 50 x 0.1 = 5 s and -2 + 87.5 x 0.04 = 1.5.
            var pointer = new PointerEventData(EventSystem.current) { position = new Vector2(50, 87.5f) };

            // The click selects the key first; the drag that follows acts on that selection.
            key.OnPointerClick(pointer);
            drag.OnBeginDrag(pointer);
            drag.OnDrag(pointer);
            drag.OnEndDrag(pointer);

            // The key keeps index 1 because 5 s still falls after the other key at 1 s.
            Assert.Equal((5.0, 1.5f), (curve.GetKeyTime(1).GetSeconds(), curve.GetKeyValue(1)));
            Assert.Equal(1.5f, key.value.keyInfo.value);
            // The delete acts on the selection left by the click. The tick lets the key entries be
            // rebuilt before they are counted.
            graphs.DeleteSelectedKeys();
            PlayerLoop.Tick();
            Assert.Equal(1, curve.keyCount);
            Assert.Single(graphs.GetComponentsInChildren<GraphKeyEntry>());
            // Clears the scaler instance that GraphOf created and destroys the templates.
            UIScaler.instance = null;
            Object.DestroyImmediate(assets);
        }
    
        [Fact]
        public async Task Dragging_a_bezier_key_s_out_handle_sets_its_tangent_in_the_curve_and_the_last_key_s_handle_stays_flat()
        {
            await OpenScene();
            var curve = new FloatCurve("localPosition.x", CurveKeyType.Bezier);
            // Three Bezier keys at 1, 4 and 7 s, so the middle key has a next key 3 s after it.
            foreach (var (t, v) in new[] { (1.0, 0f), (4.0, 1f), (7.0, 0f) }) curve.AddKey(new TimeLong(t), v);
            var (graphs, assets) = GraphOf(curve);
            var handles = graphs.GetComponentsInChildren<GraphKeyTangent>();
            var middle = handles.Single(h => h.GetComponentInParent<GraphKeyEntry>().value.keyInfo.index == 1);
            UIScaler.instance.scaleFactor.Value = 1f;

            // 6 s, 1.4 on the key area: 2 s and 0.4 past the middle key at 4 s, 1.
            middle.OnDrag(new PointerEventData(EventSystem.current) { position = new Vector2(60, 85) });

            var key = new KeyInfo();
            curve.GetKeyInfo(1, ref key);
            // The weight is 2 s over the 3 s gap to the next key, 2/3, and the slope is 0.4 / 2 =
            // 0.2.
            Assert.Equal((2 / 3f, 0.2f), (key.tanOut.x, key.tanOut.y), new Near());
            // The drag writes the same tangent into the entry's key info as into the curve.
            Assert.Equal(key.tanOut.y, middle.GetComponentInParent<GraphKeyEntry>().value.keyInfo.tanOut.y);
            PlayerLoop.Tick();
            var last = handles.Single(h => h.GetComponentInParent<GraphKeyEntry>().value.keyInfo.index == 2);
            // Before its own drag, the last key's handle sits level with its key.
            Assert.Equal(last.transform.parent.position.y, last.transform.position.y);
            last.OnDrag(new PointerEventData(EventSystem.current) { position = new Vector2(80, 85) }); // no key after it: weighed over a second
            curve.GetKeyInfo(2, ref key);
            // 8 s, 1.4 is 1 s and 1.4 from the key at 7 s: weight 1 / 1 = 1, slope 1.4 / 1 = 1.4.
            Assert.Equal((1f, 1.4f), (key.tanOut.x, key.tanOut.y), new Near());
            UIScaler.instance = null;
            Object.DestroyImmediate(assets);
        }

        /// <summary>
        /// Compares float pairs to within 1e-4 per item. The hash is constant, so only Equals
        /// decides a match.
        /// </summary>
        class Near : System.Collections.Generic.IEqualityComparer<(float, float)>
        {
            public bool Equals((float, float) a, (float, float) b) => System.Math.Abs(a.Item1 - b.Item1) < 1e-4 && System.Math.Abs(a.Item2 - b.Item2) < 1e-4;
            public int GetHashCode((float, float) a) => 0;
        }
    }
}
