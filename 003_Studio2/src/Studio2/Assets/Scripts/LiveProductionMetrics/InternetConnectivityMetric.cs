/*
 * Counts how often internet connectivity is lost between Initiate and
 * FinishInternetConnectivityEvent, and posts that count as "amount" on top of the base properties.
 * A private container subscribes to the manager's connectivity-changed event on Start and
 * unsubscribes on Stop. Initiate must come first, and each finish drops the container.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using StudioRuntimes.Managers;

namespace Studio2.Scripts.LiveProductionMetrics
{
    public class InternetConnectivityMetric : BaseLiveProductionMetric
    {
        private InternetConnectivityEventContainer _internetConnectivityEventContainer;


        public InternetConnectivityMetric(Dictionary<string, object> baseProperties) : base(baseProperties) { }

        public void Initiate(IInternetConnectivityManager internetConnectivityManager)
        {
            _internetConnectivityEventContainer = new InternetConnectivityEventContainer
            {
                InternetConnectivityManager = internetConnectivityManager
            };
            _internetConnectivityEventContainer.Start();
        }

        public Task FinishInternetConnectivityEvent()
        {
            // Unsubscribing before reading keeps later changes out of the posted count.
            _internetConnectivityEventContainer.Stop();

            var props = GetBaseProperties();
            props.Add("amount", _internetConnectivityEventContainer.noTimesConnectionLost);;

            _internetConnectivityEventContainer = null;
            return PostEvent(s_eventName, s_eventVersion, props);
        }

        private static readonly string s_eventName = "internetconnectivity_drops";
        private static readonly int s_eventVersion = 0;

        private class InternetConnectivityEventContainer
        {
            public IInternetConnectivityManager InternetConnectivityManager;

            public int noTimesConnectionLost { get; private set; }

            public void Start()
            {
                InternetConnectivityManager.onInternetConnectivityChanged += InternetConnectivityManager_onInternetConnectivityChanged;
            }

            /// <summary>
            /// Every notification with hasConnection false adds one and true notifications leave
            /// the count alone, so three drops with reconnects between them give 3.
            /// </summary>
            private void InternetConnectivityManager_onInternetConnectivityChanged(object sender, bool hasConnection)
            {
                if (!hasConnection)
                {
                    noTimesConnectionLost++;
                }
            }

            public void Stop()
            {
                InternetConnectivityManager.onInternetConnectivityChanged -= InternetConnectivityManager_onInternetConnectivityChanged;
            }

        }
    }
}
