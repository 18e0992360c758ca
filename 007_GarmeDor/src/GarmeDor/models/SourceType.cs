/*
 * Source kinds; Undefined is 0, so an unset value reads Undefined.
 */
namespace GarmeDor.models
{
	public enum SourceType
	{
		Undefined,
		MotionLibrary
	}
}
