/*
 * Asset subtypes; Undefined is the zero value and so the default.
 */
namespace GarmeDor.models.assets
{
	public enum RmpAssetSubType
	{
		Undefined,
		Biped,
		Humanoid
	}
}
