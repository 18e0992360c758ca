/*
 * Converts between DragAndDropObjectType flags, their int values and device types, so senders and
 * receivers can compare accepted types as plain int arrays.
 */
using DeviceLibrary;
using System;
using System.Collections.Generic;

namespace Assets.Studio2.Scripts.UI.DragAndDrop
{
    public static class DragAndDropUtilities
    {
        public static int[] GetValueIntArrayFromEnum(DragAndDropObjectType input)
        {
            List<int> intList = new List<int>();

            // Each defined member is tested with HasFlag, except NONE, which HasFlag reports for
            // any value; e.g. a value with two single-bit flags set yields those two ints.
            foreach(Enum enumValue in Enum.GetValues(input.GetType()))
            {
                if (input.HasFlag(enumValue) && !enumValue.Equals(DragAndDropObjectType.NONE))
                {
                    // Parses the member's name back into its underlying int value.
                    var intValue = (int)Enum.Parse(input.GetType(), enumValue.ToString());
                    intList.Add(intValue);
                }
            }
            return intList.ToArray();
        }

        public static DragAndDropObjectType GetEnumTypeFromInt(int input)
        {
            return (DragAndDropObjectType)input;
        }

        public static DragAndDropObjectType DeviceTypeToDragAndDropObjectType(InputDeviceTypes deviceType)
        {
            DragAndDropObjectType resultInputType;

            // A device type with no drag type maps to NONE, which matches no receiver because NONE
            // is left out of the int arrays.
            switch (deviceType)
            {
                case InputDeviceTypes.SUIT:
                    resultInputType = DragAndDropObjectType.INPUT_DEVICE_BODY;
                    break;
                case InputDeviceTypes.LEFT_HAND:
                    resultInputType = DragAndDropObjectType.INPUT_DEVICE_HAND_LEFT;
                    break;
                case InputDeviceTypes.RIGHT_HAND:
                    resultInputType = DragAndDropObjectType.INPUT_DEVICE_HAND_RIGHT;
                    break;
                case InputDeviceTypes.FACECAP:
                    resultInputType = DragAndDropObjectType.INPUT_DEVICE_FACE;
                    break;
                default:
                    resultInputType = DragAndDropObjectType.NONE;
                    break;
            }

            return resultInputType;
        }
    }
}
