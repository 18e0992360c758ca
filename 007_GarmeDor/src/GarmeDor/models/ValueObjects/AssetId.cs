/*
 * Asset id wrapper. Its factories map a null string to null and take a Guid through its default
 * D-format string.
 */
using System;
using Newtonsoft.Json;

namespace GarmeDor.models.ValueObjects
{
	[JsonConverter(typeof(ValueObjectJsonConverter))]
	public sealed class AssetId : ValueObject
	{
		private AssetId(string value) : base(value)
		{
		}

		public static AssetId FromString(string value) => value == null ? null : new AssetId(value);

		public static AssetId FromGuid(Guid guid) => new AssetId(guid.ToString());
	}
}
