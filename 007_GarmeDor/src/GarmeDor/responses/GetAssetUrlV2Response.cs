/*
 * Carries the V2 upload target as an object, not a string.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class GetAssetUrlV2Response {
		public RmpTempAssetUrl GetAssetUrlV2 { get; set; }
	}
}
