/*
 * Insertion position choices spaced in tens: first, last or a custom position.
 */
namespace Assets.Studio2.Scripts.UI
{
    public enum Placement
    {
        FIRST = 10,
        LAST = 20,
        CUSTOM = 30
    }
}
