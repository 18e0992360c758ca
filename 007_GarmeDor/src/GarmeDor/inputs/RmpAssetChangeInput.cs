/*
 * Describes a single property change on an asset. Id and Index are written under the lowercase
 * JSON names.
 */
using Newtonsoft.Json;

namespace GarmeDor.models.inputs {    
	public class RmpAssetChangeInput {
		[JsonProperty("id")]
		public string Id { get; set; }
		public long client_ts { get; set; }
		public string property_path { get; set; }
		public string property_data { get; set; }
		/// <summary>
		/// The nullable Index means a change can carry no index at all, which is not the same as
		/// index zero.
		/// </summary>
		[JsonProperty("index")]
		public int? Index { get; set; }
	}
}
