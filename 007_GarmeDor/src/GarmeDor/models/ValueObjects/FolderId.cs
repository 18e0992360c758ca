/*
 * Folder id wrapper. FromString maps null to null, and EmptyFolderId is one shared instance
 * holding the empty string.
 */
using Newtonsoft.Json;

namespace GarmeDor.models.ValueObjects
{
	[JsonConverter(typeof(ValueObjectJsonConverter))]
	public sealed class FolderId : ValueObject
	{
		private FolderId(string value) : base(value)
		{
		}

		public static FolderId FromString(string value) => value == null ? null : new FolderId(value);

		public static readonly FolderId EmptyFolderId = new FolderId(string.Empty);
	}
}
