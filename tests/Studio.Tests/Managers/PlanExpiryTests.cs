/*
 * Checks the plan expiry notice in a fully booted Studio. The helper signs out, writes a STARTER
 * entitlement with the chosen expiry into the booted Studio's backend for the selected team, and
 * signs in again, so the new expiry is read at sign-in. With 3.5 days left, a notice starting
 * "Your Jalvorix" must appear as an error with a manage button. After renewing to 60 days and
 * signing in again, the notice must go away.
 */
using System;
using System.Linq;
using Entities.Persistence.Notifications;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Managers
{
    /// <summary>The notice the started Studio shows when the selected team's plan is about to expire.</summary>
    [Collection("Unity")]
    public class PlanExpiryTests : IDisposable
    {
        readonly BootedStudioTests booted = new BootedStudioTests();
        readonly GameObject ui = new GameObject("ui");

        public void Dispose() { UnityEngine.Object.DestroyImmediate(ui); booted.Dispose(); }

        void SignInAgainWithThePlanExpiringIn(string email, double days)
        {
            string team = StudioRuntimeUnity.selectedTeamId.Value;
            StudioRuntimeUnity.loginAPI.SignOut();
            // The expiry is counted from the current UTC time, so 3.5 days shows as "3 days" in
            // the asserted message, with the half day dropped.
            booted.boot.Backend.TeamEntitlements[team] = JObject.FromObject(new { plan = "STARTER", expires_at = DateTime.UtcNow.AddDays(days) });
            Assert.True(booted.Run(StudioRuntimeUnity.loginAPI.SignIn(email, BootedStudioTests.PASSWORD)));
        }

        /// <summary>
        /// Returns the first notification whose message starts with "Your Jalvorix", or null when
        /// there is none.
        /// </summary>
        static INotification Notice() => NotificationSystem.notifications.FirstOrDefault(n => n.Message.StartsWith("Your Jalvorix"));

        [Fact]
        public void Signing_in_to_a_team_whose_plan_expires_within_two_weeks_shows_the_notice_until_the_plan_is_renewed()
        {
            var (_, email) = booted.SignIn(ui);
            Assert.Null(Notice()); // the free plan does not expire

            SignInAgainWithThePlanExpiringIn(email, 3.5);
            Assert.True(booted.boot.RunUntil(() => Notice() != null, TimeSpan.FromSeconds(10)));
            var notice = (BaseNotification)Notice();
            Assert.Equal(("Your Jalvorix Starter plan is expiring in <b>3 days</b></b>", NotificationType.Error, "Manage subscription"), (notice.Message, notice.Type, notice.ButtonText));

            SignInAgainWithThePlanExpiringIn(email, 60);
            Assert.True(booted.boot.RunUntil(() => Notice() == null, TimeSpan.FromSeconds(10)));
            booted.Settle();
        }
    }
}
