/*
 * Carries the team's avatars as a list of RmpUserAvatar records.
 */
using System.Collections.Generic;

namespace GarmeDor.models.responses {
	internal class GetTeamAvatarsResponse {
		public List<RmpUserAvatar> GetTeamAvatars { get; set; }
	}
}
