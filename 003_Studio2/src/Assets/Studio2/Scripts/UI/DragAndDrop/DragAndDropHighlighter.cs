/*
 * Flag enum of kinds of dragged object, each a separate bit so one mask can combine several, plus
 * a highlight level running from hidden through semi to full.
 */
using System;

namespace Assets.Studio2.Scripts.UI.DragAndDrop
{
    [Flags]
    public enum DragAndDropObjectType
    {
        NONE = 0,
        ENTITY = 1,

        INPUT_DEVICE_BODY = 2,
        INPUT_DEVICE_HAND_LEFT = 4,
        INPUT_DEVICE_SMARTGLOVE_LEFT = INPUT_DEVICE_HAND_LEFT,
        INPUT_DEVICE_FACE = 8,
        INPUT_DEVICE_HAND_RIGHT = 16,
        INPUT_DEVICE_SMARTGLOVE_RIGHT = INPUT_DEVICE_HAND_RIGHT,

        CLIP = 32,
        CHARACTER = 64,
    }

    public enum HighlighterState
    {
        HIDDEN = 0,
        SEMI,
        FULL,
    }
}
