/*
 * Turns a promo tile's studio-internal link into an enum value and acts on it. The tile overload
 * checks the link type, GetDeeplinkEnum strips the internal prefix, lowercases the rest, turns
 * hyphens into spaces and splits on '/', then the first segment chooses dashboard panels or help
 * articles and the second is matched against that enum. The enum is dispatched by its runtime type
 * to the dashboard UI or the article opener, and its description is returned. A link that cannot
 * be resolved at any step throws instead of falling back to a default.
 */
using System;
using Assets.Studio2.Scripts.UI;
using Entities.Extensions;
using GarmeDor.models;
using Studio2.Scripts.Views.DashboardView.UI;
using StudioRuntimes.Utilities;
using UnityEngine;

namespace Studio2.Scripts.Utilities
{
    public static class DeeplinkHelper
    {
        /// <summary>
        /// Returns the corresponding Dashboard Panel enum value, or throws an exception if the link doesn't match a panel.
        /// Assumes full deeplink starting with 'studio/dashboard/' has been parsed beforehand.
        /// </summary>
        private static DashboardPanelsEnum DeeplinkPathToDashboardPanel(string path)
        {
            // Matches the path against each panel's description, ignoring case; the first match in
            // declaration order wins.
            foreach (DashboardPanelsEnum dashboardPanel in Enum.GetValues(typeof(DashboardPanelsEnum)))
            {
                if (string.Equals(dashboardPanel.GetDescription(), path, StringComparison.OrdinalIgnoreCase))
                {
                    return dashboardPanel;
                }
            }

            throw new NotImplementedException("Deeplink path could not be resolved to a DashboardPanelsEnum: " + path);
        }

        private static HelpArticles DeeplinkPathToHelpArticle(string path)
        {
            // Help articles match on the enum member name, ignoring case, not on the description
            // as panels do.
            foreach (HelpArticles article in Enum.GetValues(typeof(HelpArticles)))
            {
                if (string.Equals(article.ToString(), path, StringComparison.OrdinalIgnoreCase))
                {
                    return article;
                }
            }

            throw new NotImplementedException("Deeplink path could not be resolved to a HelpArticles: " + path);
        }

        private static Enum GetDeeplinkEnum(string deeplink)
        {
            string enumInternalLinkPath = RmpPromoTileLinkTypes.StudioInternal.GetDescription();

            // The prefix is checked on the raw link, so this check is case-sensitive even though
            // the rest of the path is lowercased afterwards.
            if (!deeplink.StartsWith(enumInternalLinkPath))
            {
                throw new InvalidOperationException($"Deeplink does not start with {enumInternalLinkPath}: {deeplink}");
            }

            // Example: prefix followed by "dashboard/My-Panel" becomes "dashboard/my panel" and
            // splits into "dashboard" and "my panel", so a panel description written as "My Panel"
            // matches.
            deeplink = deeplink.Remove(0, enumInternalLinkPath.Length).ToLowerInvariant().Replace('-', ' ');
            string[] deeplinkWords = deeplink.Split('/');
            // Only the first two segments are read; any further segments are ignored.
            switch (deeplinkWords[0])
            {
                case "dashboard":
                    return DeeplinkPathToDashboardPanel(deeplinkWords[1]);
                case "helparticles":
                    return DeeplinkPathToHelpArticle(deeplinkWords[1]);
                default:
                    throw new NotImplementedException($"Deeplink path could not be resolved: {deeplinkWords[0]}");
            }
        }


        public static void OpenDeeplink(Enum deeplinkEnum)
        {
            // Type patterns dispatch on the runtime type of the boxed enum; an enum of any other
            // type throws.
            switch (deeplinkEnum)
            {
                case DashboardPanelsEnum dashboardPanelsEnum:
                    StudioUIManager.uiContextManager.SetDashboardPanel(dashboardPanelsEnum);
                    break;
                case HelpArticles helpArticles:
                    UiUtilities.OpenArticle(helpArticles);
                    break;
                default:
                    throw new NotImplementedException(deeplinkEnum.GetType().ToString());
            }
        }

        /// <summary>
        /// Invokes this promo tile's deeplink action and returns a display name for that action.
        /// </summary>
        public static string OpenDeeplink(this RmpPromoTile promoTile)
        {
            // Non-internal tiles are rejected before parsing, so GetDeeplinkEnum only ever
            // receives links of the studio-internal type.
            if (promoTile.GetLinkType() != RmpPromoTileLinkTypes.StudioInternal)
            {
                throw new InvalidOperationException(
                    $"Link type is {promoTile.GetLinkType()}, expected {RmpPromoTileLinkTypes.StudioInternal}");
            }
            Enum deeplinkEnum = GetDeeplinkEnum(promoTile.Link);
            OpenDeeplink(deeplinkEnum);
            
            // For a dashboard panel this is the same text that was matched in the link.
            return deeplinkEnum.GetDescription();
        }
    }
}
