/*
 * Loads the selected team's promo tiles into an observable list and reloads it whenever the team
 * changes. Downloads tile and release images over one shared HttpClient, giving null instead of
 * throwing for a missing URL or a failed request.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using Entities.Helper;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.inputs;
using StudioRuntimes.FileAPI.Team;

namespace StudioRuntimes.Managers
{
    /// <summary>The dashboard's promo tiles of the selected team, and their and the releases' images.</summary>
    public class InfoManager : IInfoManager
    {
        private static readonly HttpClient s_httpClient = new HttpClient();
        private readonly TeamApi _teamApi;
        private readonly TeamAPI _teamAPI;

        public EventList<RmpPromoTile> PromoTiles { get; } = new EventList<RmpPromoTile>();

        public InfoManager(TeamApi teamApi, TeamAPI teamAPI)
        {
            _teamApi = teamApi;
            _teamAPI = teamAPI;
            // The reload is started without awaiting, so the handler returns before the tiles
            // arrive.
            _teamAPI.onTeamChanged += (_, _) => LoadPromoTiles().FireAndForgetExecute();
        }

        public async Task LoadPromoTiles()
        {
            // utc_offset is in whole minutes, e.g. 120 at UTC+2. The list below is emptied and
            // refilled in place, so subscribers to PromoTiles see the change.
            List<RmpPromoTile> tiles = await _teamApi.ListPromoTiles(new RmpPromoTileInput
            {
                team_id = _teamAPI.selectedTeamId, utc_offset = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes,
            });
            PromoTiles.Clear();
            PromoTiles.AddRange(tiles ?? new List<RmpPromoTile>());
        }

        public Task<byte[]> DownloadPromoTileImage(RmpPromoTile promoTile) => Download(promoTile?.ImageUrl);

        public Task<byte[]> DownloadReleaseInfoImage(IVersionInfo versionInfo) => Download(versionInfo?.ImageUrl);

        private static async Task<byte[]> Download(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            try
            {
                return await s_httpClient.GetByteArrayAsync(url);
            }
            catch (HttpRequestException)
            {
                // Only an HttpRequestException gives null here. Other exceptions, such as a
                // timeout's TaskCanceledException, reach the caller.
                return null;
            }
        }
    }
}
