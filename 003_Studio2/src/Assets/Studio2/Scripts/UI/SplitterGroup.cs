/*
 * Splitter axis choice and handle side, where DOWN is another name for BOTTOM.
 */
using UnityEngine;

namespace Assets.Studio2.Scripts.UI
{
    enum Direction
    {
        WIDTH,
        HEIGHT
    }

    public enum HandlePosition
    {
        TOP,
        BOTTOM,
        LEFT,
        RIGHT,
        DOWN = BOTTOM
    }
}
