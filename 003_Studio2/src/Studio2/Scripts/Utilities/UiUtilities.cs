/*
 * Stateless helpers that the views call for display text and colours. They cover unit conversion
 * and length formatting driven by the measurement setting, enum-to-dropdown lists, colour picks
 * from StudioColorManager by luminance or state, plan expiry checks, user names, dates, plurals,
 * line wrapping and help links. The measurement setting and the colours are read anew on each
 * call.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Assets.Studio2.Scripts.Models.Sources;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Entities.Abstractions.Generics;
using Entities.Extensions;
using Entities.Helper;
using EntityTypes.Enums;
using GarmeDor.models.ValueObjects;
using Assets.Studio2.Scripts.UI;
using Studio2.Scripts.UI.ColorManagement;
using StudioRuntimes.Managers;
using StudioRuntimes.Utilities;
using StudioRuntimes.FileAPI.Team;
using UnityEngine;
using ILogger = Serilog.ILogger;

namespace Studio2.Scripts.Utilities
{
    /// <summary>Formatting, measurement units, links and colours shared by the views.</summary>
    public static class UiUtilities
    {
        public enum MeasurementMetrics
        {
            [Description("Metric")] METRIC,
            [Description("Imperial")] IMPERIAL
        }

        private const float METERS_PER_INCH = 0.0254f;
        private const int INCHES_PER_FOOT = 12;
        private const float DISABLED_ALPHA = 0.5f;
        private const int PLAN_EXPIRING_SOON_DAYS = 14;

        public static float MetersToCm(float meters) => meters * 100f;

        public static float CmToMeters(float cm) => cm / 100f;

        /// <summary>
        /// Example: 5 ft 11 in = 71 in × 0.0254 = 1.8034 m.
        /// </summary>
        public static float FeetAndInchesToMeters(float feet, float inches) => (feet * INCHES_PER_FOOT + inches) * METERS_PER_INCH;

        public static void MetersToFeetAndInches(float meters, out int feet, out float inches)
        {
            // Rounding to a tenth of an inch first keeps float noise out of the split. For
            // example, 1.8 m gives 70.866 in, which rounds to 70.9 in, or 5 ft and 10.9 in.
            float totalInches = (float)Math.Round(meters / METERS_PER_INCH, 1);
            feet = (int)(totalInches / INCHES_PER_FOOT);
            inches = totalInches - feet * INCHES_PER_FOOT;
        }

        public static string GetMeasurementString(float value, int decimalPlaces = 1) =>
            GetMeasurementString(value, decimalPlaces, CultureInfo.CurrentCulture);

        /// <summary>
        /// The pattern allows up to precision decimals and drops trailing zeros, so with precision
        /// 1, 12.50 gives "12.5" and 12.0 gives "12". With precision 0 the pattern "0." prints
        /// whole numbers. The decimal separator follows the given culture.
        /// </summary>
        public static string GetMeasurementString(float value, int precision, CultureInfo culture) =>
            Math.Round(value, precision).ToString("0." + new string('#', precision), culture);

        /// <summary>
        /// Centimetres with no decimals, for example 1.8 m gives "180".
        /// </summary>
        public static string GetMetricMeasurementString(float meters) => GetMeasurementString(MetersToCm(meters), 0);

        /// <summary>A length in the unit the settings choose: "180 cm" or "5' 11\"".</summary>
        public static string GetCurrentSettingMeasurementString(float meters)
        {
            if (StudioRuntimeUnity.playerPrefs.studioSettingsOptions.MeasurementMetric.Value == MeasurementMetrics.METRIC)
                return $"{GetMetricMeasurementString(meters)} cm";
            MetersToFeetAndInches(meters, out int feet, out float inches);
            // Rounding can reach 12, for example 71.6 in is 5 ft and 11.6 in, which rounds to 12.
            // The carry below turns that into 6' 0" rather than 5' 12".
            int wholeInches = (int)Math.Round(inches);
            if (wholeInches >= INCHES_PER_FOOT)
            {
                feet++;
                wholeInches -= INCHES_PER_FOOT;
            }
            return $"{feet}' {wholeInches}\"";
        }

        public static EventList<GenericDropdownOption> GetDropdownOptions<T>() where T : struct, Enum
        {
            var options = new EventList<GenericDropdownOption>();
            // Options follow Enum.GetValues order, which is sorted by underlying value, so an
            // option's index matches the value's place in that order.
            foreach (T value in Enum.GetValues(typeof(T)))
                options.Add(new GenericDropdownOption(value.GetDescription()));
            return options;
        }

        public static Vector3Values ToVector3Values(TransformAxis axes)
        {
            // The result holds just the X, Y and Z flags set in axes; if none of them is set, it
            // stays NONE.
            Vector3Values values = Vector3Values.NONE;
            if (axes.HasFlag(TransformAxis.X)) values |= Vector3Values.X;
            if (axes.HasFlag(TransformAxis.Y)) values |= Vector3Values.Y;
            if (axes.HasFlag(TransformAxis.Z)) values |= Vector3Values.Z;
            return values;
        }

        public static float GetInteractableAlpha(bool isInteractable) => isInteractable ? 1f : DISABLED_ALPHA;

        /// <summary>Dark text on light backgrounds, light text on dark ones.</summary>
        public static Color GetPrimaryTextColorOnBgColor(Color background)
        {
            // The weights are the Rec. 601 luma coefficients. Pure yellow (1, 1, 0) gives 0.886,
            // which is above 0.5, so it takes the dark text colour.
            float luminance = 0.299f * background.r + 0.587f * background.g + 0.114f * background.b;
            return StudioColorManager.GetColor(luminance > 0.5f ? UIColorTags.PrimaryTextDark : UIColorTags.PrimaryTextNormal);
        }

        /// <summary>Error colour for an invalid value, normal text for a valid saved one, warning for a valid unsaved one.</summary>
        public static Color GetValidatableTextColor(bool isValid, bool isSaved)
        {
            if (!isValid) return StudioColorManager.GetColor(UIColorTags.SignalErrorPrimary);
            return StudioColorManager.GetColor(isSaved ? UIColorTags.PrimaryTextNormal : UIColorTags.SignalWarningPrimary);
        }

        public static bool IsPlanExpiringSoon(IPlanEntitlements entitlements) =>
            CommercialManagerHelper.IsPlanExpiring(entitlements, out _) &&
            CommercialManagerHelper.GetPlanExpiringInDays(entitlements) <= PLAN_EXPIRING_SOON_DAYS;

        public static Color GetPlanExpirationColor(IPlanEntitlements entitlements) =>
            StudioColorManager.GetColor(IsPlanExpiringSoon(entitlements) ? UIColorTags.SignalErrorPrimary : UIColorTags.PrimaryTextNormal);

        /// <summary>"You" for the current user, otherwise the team member's name.</summary>
        public static string GetUsername(this UserId userId, ITeamAPI teamAPI, ILogger logger, UserId currentUserId)
        {
            // A null id gives an empty string. Any exception from the team lookup is logged as a
            // warning and also gives an empty string instead of propagating.
            if (userId == null) return string.Empty;
            if (userId.Equals(currentUserId)) return "You";
            try
            {
                return teamAPI.GetTeamUsernameById(userId);
            }
            catch (Exception e)
            {
                logger.Warning(e, "No team member name for user {UserId}", userId.Value);
                return string.Empty;
            }
        }

        public static string TimestampToDateString(long unixTimeMilliseconds) =>
            TimeHelper.UnixTimeInMillisecondsToDateTime(unixTimeMilliseconds).ToLocalTime()
                .ToString("MMM d, yyyy", CultureInfo.InvariantCulture);

        public static string SingularPluralCountText(this long count, string singular) =>
            $"{count} {singular}{(count == 1 ? string.Empty : "s")}";

        public static string SingularPluralCountText(this int count, string singular) => SingularPluralCountText((long)count, singular);

        public static string SingularPluralCountText(this double count, string singular) =>
            $"{count.ToString(CultureInfo.InvariantCulture)} {singular}{(count == 1 ? string.Empty : "s")}";

        public static string UppercaseFirstLetter(string text) =>
            string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);

        /// <summary>Breaks the text into lines of at most maxLineLength characters, between words.</summary>
        public static string StringToMultiLine(string text, int maxLineLength)
        {
            // Null, empty, or text within the limit comes back unchanged.
            if (string.IsNullOrEmpty(text) || text.Length <= maxLineLength) return text;
            var result = new StringBuilder();
            int lineLength = 0;
            foreach (string word in text.Split(' '))
            {
                // Trace for "aa bb cc" with a limit of 5: "aa" (2), then " bb" brings it to 5,
                // which is allowed, then "cc" would reach 8, so a newline starts, giving "aa
                // bb\ncc". A single word longer than the limit stays whole on its own line.
                if (lineLength > 0 && lineLength + 1 + word.Length > maxLineLength)
                {
                    result.Append('\n');
                    lineLength = 0;
                }
                else if (lineLength > 0)
                {
                    result.Append(' ');
                    lineLength++;
                }
                result.Append(word);
                lineLength += word.Length;
            }
            return result.ToString();
        }

        public static string GetUrl(this HelpArticles article) => article.GetDescription();

        public static void OpenArticle(HelpArticles article) => Application.OpenURL(GetUrl(article));

        /// <summary>
        /// Only absolute http or https URIs pass; relative paths and other schemes such as mailto:
        /// or file: are rejected.
        /// </summary>
        public static bool IsValidUrl(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }
}
