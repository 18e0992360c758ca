/*
 * Switches the NewFootLocks flag on through a settings record and creates three flag behaviours.
 * The one for the flag stays active, the inverted one is hidden, and the one naming an unknown
 * flag is left as it was.
 */
using Entities.Helper;
using Jalvorix.Configuration;
using Studio.Tests.Support;
using Studio2.Scripts.Models;
using Xunit;

namespace Studio.Tests.Managers
{
    public class FeatureFlagTests : UnityScene
    {
        /// <summary>Settings that switch the new foot locks on or off, and nothing else on.</summary>
        record FootLocks(bool On) : ISettings
        {
            /// <summary>
            /// Only the NewFootLocks key answers with On; every other key gets its default, so no
            /// other flag is switched on.
            /// </summary>
            public T GetValue<T>(string key, T defaultValue = default) => key == "FeatureFlags.NewFootLocks" ? (T)(object)On : defaultValue;
            public void Clear() { }
        }

        [Fact]
        public void A_switched_on_flag_shows_its_ui_hides_the_ui_it_replaces_and_an_unknown_flag_leaves_the_object_alone()
        {
            FeatureFlags.NewFootLocks.SetEnabled(new FootLocks(true));
            try
            {
                var newUi = Create<FeatureFlagBehaviour>(b => b.selectedFlag = "NewFootLocks");
                var oldUi = Create<FeatureFlagBehaviour>(b => { b.selectedFlag = "NewFootLocks"; b.inverted = true; });
                var unknown = Create<FeatureFlagBehaviour>(b => b.selectedFlag = "NoSuchFlag");

                Assert.True(newUi.gameObject.activeSelf);
                Assert.False(oldUi.gameObject.activeSelf);
                Assert.True(unknown.gameObject.activeSelf);
            }
            finally { FeatureFlags.NewFootLocks.SetEnabled(new FootLocks(false)); }
        }
    }
}
