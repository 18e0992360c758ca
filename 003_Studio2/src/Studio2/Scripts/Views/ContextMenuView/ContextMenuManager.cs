/*
 * Arrow directions number 0–5 by position; invoker types hold explicit values 0, 10, 20, 30.
 */
namespace Studio2.Scripts.Views.ContextMenuView
{
    public enum ContextMenuArrowDirections
    {
        NONE,
        TOP,
        BOTTOM,
        LEFT,
        RIGHT,
        TOP_RIGHT 
    }
    
    public enum InvokerType
    {
        NONE = 0, 
        ON_CLICK = 10,
        ON_RIGHT_CLICK = 20,
        ON_ANY_CLICK = 30,
    }
}
