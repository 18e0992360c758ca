/*
 * Checks that a LocomotionPostProcessProgressIndicator, after SetOnSceneLoaded, follows
 * PostProcessRequestMessage sent through Messenger. A partial request marks it partially processed
 * and shows its first child, and a full request clears that state. After SetOnSceneUnloaded it
 * ignores further messages.
 */
using Assets.Studio2.Scripts.Views.CenterPanelView;
using Studio.Tests.Support;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Views.Messages;
using Xunit;

namespace Studio.Tests.Managers
{
    public class MessengerTests : UnityScene
    {
        [Fact]
        public void The_post_process_indicator_follows_the_timelines_messages_until_the_scene_closes()
        {
            var indicator = Create<LocomotionPostProcessProgressIndicator>();
            indicator.SetOnSceneLoaded(null);

            Messenger.Send(new PostProcessRequestMessage(false)); // the timeline post-processed an edited range only
            Assert.True(indicator.IsPartiallyProcessed);
            Assert.True(indicator.transform.GetChild(0).gameObject.activeSelf);
            // A full post-process request (true) clears the partial state set by the request
            // above.
            Messenger.Send(new PostProcessRequestMessage(true));
            Assert.False(indicator.IsPartiallyProcessed);

            indicator.SetOnSceneUnloaded();
            Messenger.Send(new PostProcessRequestMessage(false));
            Assert.False(indicator.IsPartiallyProcessed);
        }
    }
}
