/*
 * Checks a live forward entry of the centre panel. The entry should list only the included
 * connections of its item. Its last-element flag should change only on the tick after another item
 * and another sibling have been added under the same parent.
 */
using Assets.Studio2.Scripts.Views.LiveStreamingView.UI;
using Assets.Studio2.Scripts.Views.UI.LiveStreamingView;
using Studio.LiveStreamFrames.Structs;
using Studio.Tests.Support;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Views3D
{
    public class LiveForwardCenterPanelTests : UnityScene
    {
        [Fact]
        public void An_active_forward_shows_its_included_connections_and_stops_being_last_once_another_is_listed_below()
        {
            // A StudioUIManager with a fresh config makes StudioUIManager.config, with its forward
            // list, available to the entry.
            Create<StudioUIManager>(m => Set(m, "_config", new StudioUIManager.StudioUIManagerConfig()));
            var item = new LiveStreamingItem { target = LiveStreamingTarget.UNREAL_ENGINE_5 };
            item.liveStreamingConnectionItems.Add(new LiveStreamingConnectionItem("127.0.0.1") { isIncluded = true });
            item.liveStreamingConnectionItems.Add(new LiveStreamingConnectionItem("127.0.0.2"));
            StudioUIManager.config.liveForwardItems.Add(item);
            var list = new GameObject("centre panel list");
            var entry = Create<LiveStreamingCenterPanelEntry>(e => { e.InitializeData(item); e.transform.SetParent(list.transform); });
            // Only the included first connection is listed; the second is not included and is left
            // out.
            Assert.Equal("IP 127.0.0.1 Port 14043", entry.LiveForwardingTargets);

            // A sibling is added after the entry and a second item joins the forward list, yet the
            // flag stays true until the tick, so it is refreshed per frame and not on the change.
            new GameObject("next forward").transform.SetParent(list.transform);
            StudioUIManager.config.liveForwardItems.Add(new LiveStreamingItem { target = LiveStreamingTarget.UNITY });
            Assert.True(entry.IsLastElement);
            PlayerLoop.Tick();
            Assert.False(entry.IsLastElement);
            // Destroying the list also destroys the entry and the sibling parented under it.
            Object.DestroyImmediate(list);
        }
    }
}
