/*
 * Drives a GraphKeysManager over three linear keys with a click, a selection box and a delete. It
 * checks which entries are selected and what is left in the key list. The manager builds its
 * entries from an inactive template one tick after SetDataSource.
 */
using System.Linq;
using Entities.Abstractions.Generics;
using Entities.Animation.AnimXCurves;
using EntityTypes;
using Studio.Tests.Support;
using Studio2.Scripts.Views.GraphView.UI;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class GraphKeyEditTests : UnityScene
    {
        [Fact]
        public void Clicking_a_key_selects_only_it_a_box_adds_the_keys_inside_and_delete_takes_the_selection_out()
        {
            // A UI manager with a fresh config is in place before any graph component is created.
            Create<StudioUIManager>(m => Set(m, "_config", new StudioUIManager.StudioUIManagerConfig()));
            var assets = new GameObject("assets");
            assets.SetActive(false);
            var template = new GameObject("prefabSource");
            template.transform.SetParent(assets.transform);
            Set(template.AddComponent<GraphKeyEntry>(), "ui", new GraphKeyEntry.UI());
            template.AddComponent<GraphKeyDragController>();
            var keys = new EventList<GraphKey>();
            foreach (var (t, v) in new[] { (0.0, 0f), (1.0, 0.5f), (2.0, 2f) })
                keys.Add(new GraphKey { keyInfo = new KeyInfo { time = new TimeLong(t), value = v, linearInterpolation = true } });
            var manager = Create<GraphKeysManager>(m => Set(m, "prefabSource", template));
            manager.SetDataSource(keys);
            PlayerLoop.Tick();
            var entries = manager.GetComponentsInChildren<GraphKeyEntry>();
            bool onlyThis = false;
            // Set when a plain click leaves just one key selected.
            manager.onOnlyThisKeySelected += (_, _) => onlyThis = true;

            Click(entries.Single(e => e.value == keys[1]));
            Assert.True(onlyThis);
            Assert.Equal(new[] { keys[1] }, manager.GetSelectedKeyEntries().Select(e => e.value));
            // The box keeps the clicked key and adds the key at (2 s, 2); the delete below shows
            // which two were selected.
            manager.UpdateSelectionInKeys(2.5f, 0.5f, 3f, 0f);
            Assert.Equal(2, entries.Count(e => e.isLocalSelectedValue));

            manager.DeleteSelectedKeys();
            // Only the key at 0 s survives.
            Assert.Equal(new[] { 0f }, keys.Select(k => k.keyInfo.value));
            Assert.Empty(manager.GetSelectedKeyEntries());
            Object.DestroyImmediate(assets);
        }
    }
}
