/*
 * Holds the created RmpAsset under the single property CreateAsset.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models.responses {
	internal class CreateAssetResponse {
		public RmpAsset CreateAsset { get; set; }
	}
}
