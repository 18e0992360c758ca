/*
 * Sync operation kinds, plus a parser for their upper-case string form.
 */
namespace GarmeDor.models
{
	public enum RmpOperation
	{
		Create,
		Update,
		Delete,
		Undefined
	}

	public static class RmpOperationExt
	{
		public static RmpOperation ToOperation(this string value)
		{
			// Matching is case-sensitive, so "update" or null returns Undefined.
			switch (value)
			{
				case "CREATE":
					return RmpOperation.Create;
				case "UPDATE":
					return RmpOperation.Update;
				case "DELETE":
					return RmpOperation.Delete;
			}
			return RmpOperation.Undefined;
		}
	}
}
