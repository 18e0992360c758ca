/*
 * Clip subtypes, with Undefined as the zero and default value.
 */
namespace GarmeDor.models.assets
{
	public enum RmpClipSubType
	{
		Undefined,
		Actor_Clip,
		Character_Clip,
		Live_Actor_Clip,
		Motion_Clip,
		UNIVERSAL_CONTROLLER
	}
}
