/*
 * Enum of default preview characters; NEWTON, its only member, equals zero.
 */
namespace Studio2.Scripts.Views.LibraryView.LibraryAssetEntry
{
    public enum DefaultPreviewCharacter
    {
        NEWTON
    }
}
