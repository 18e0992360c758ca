/*
 * Asset kinds, NONE first; CAMERA is an alias sharing Camera's value.
 */
namespace GarmeDor.models.assets
{
	public enum RmpAssetType
	{
		NONE,
		Action,
		Actor,
		Animation,
		Camera,
		Character,
		Imported_Character,
		Environment,
		Light,
		Prop,
		Recording,
		Take,
		Live_Input,
		Folder,
		ClipGroup,
		Person,
		Model,
		MARKER,
		CAMERA = Camera
	}
}
