/*
 * User roles listed from Owner (0) through Viewer (4).
 */
namespace GarmeDor.models
{
	public enum RmpUserRole
	{
		Owner,
		Admin,
		Creator,
		Member,
		Viewer
	}
}
