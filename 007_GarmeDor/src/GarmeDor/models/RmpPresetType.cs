/*
 * Preset kinds EXPORT, ACTOR and FACE_FILTER, numbered 0 to 2.
 */
namespace GarmeDor.models
{
	public enum RmpPresetType
	{
		EXPORT,
		ACTOR,
		FACE_FILTER
	}
}
