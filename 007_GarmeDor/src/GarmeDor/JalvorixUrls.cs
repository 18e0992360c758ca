/*
 * Builds the backend addresses for an environment. For LocalHost each static getter returns a
 * settings value; for any other environment it fills the environment's subdomain label into a
 * fixed https or wss pattern. An instance keeps one environment only to derive the settings page
 * from the web address.
 */
using System;
using GarmeDor.models.auth;
using Jalvorix.Configuration;

namespace GarmeDor
{
	/// <summary>The web, API, realtime and CDN addresses of each environment. LocalHost reads them from the settings
	/// section "LocalHost" (WebUrl, TeamApiUrl, TeamApiRealtimeUrl, TeamCdnUrl), which point at the local stand-ins.</summary>
	public class JalvorixUrls
	{
		private readonly AuthEnvironment _env;

		public JalvorixUrls(AuthEnvironment env)
		{
			_env = env;
		}

		public string GetJalvorixSettingsUrl() => GetEnvironmentUrl(_env) + "/settings";

		public static string GetEnvironmentUrl(AuthEnvironment env) =>
			env == AuthEnvironment.LocalHost ? Local("WebUrl") : $"https://id.{Domain(env)}.example";

		public static string GetTeamApiUrl(AuthEnvironment env) =>
			env == AuthEnvironment.LocalHost ? Local("TeamApiUrl") : $"https://api.{Domain(env)}.example/graphql";

		public static string GetTeamApiRealTimeId(AuthEnvironment env) =>
			env == AuthEnvironment.LocalHost ? Local("TeamApiRealtimeUrl") : $"wss://realtime.{Domain(env)}.example/graphql";

		public static string GetTeamCdnUrl(AuthEnvironment env) =>
			env == AuthEnvironment.LocalHost ? Local("TeamCdnUrl") : $"https://cdn.{Domain(env)}.example";

		/// <summary>
		/// Reads the key under the LocalHost prefix and throws when the setting is absent, so a
		/// missing local address fails at once instead of giving a null URL.
		/// </summary>
		internal static string Local(string key) =>
			SettingsManager.Current.GetValue<string>("LocalHost." + key)
			?? throw new InvalidOperationException($"The setting LocalHost.{key} is not set; it must point at the local stand-in.");

		/// <summary>
		/// Any environment not listed, Production included, maps to prod.
		/// </summary>
		private static string Domain(AuthEnvironment env)
		{
			switch (env)
			{
				case AuthEnvironment.Development: return "dev";
				case AuthEnvironment.DevRelease: return "devrelease";
				case AuthEnvironment.Staging: return "staging";
				case AuthEnvironment.Daily: return "daily";
				default: return "prod";
			}
		}
	}
}
