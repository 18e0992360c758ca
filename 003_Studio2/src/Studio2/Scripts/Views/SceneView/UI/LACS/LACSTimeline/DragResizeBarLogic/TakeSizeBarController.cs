/*
 * Drag axis constraints, and the eight resize directions listed clockwise from top-right.
 */
namespace Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.DragResizeBarLogic
{
    public enum DragType
    {
        Free,
        Horizontal,
        Vertical
    }
    public enum ResizeType
    {
        TopRight, Right, BottomRight, Bottom, BottomLeft, Left, TopLeft, Top
    }
}
