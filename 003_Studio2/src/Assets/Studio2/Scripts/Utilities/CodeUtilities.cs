using System;
using System.Collections.Generic;
using System.Linq;

namespace Studio2.Scripts.Utilities
{
    public static class CodeUtilities
    {
        /// <summary>
        /// Reads the enum's names and values once, so repeated GetNextEnumItem calls do not rebuild
        /// the lists.
        /// </summary>
        public class EnumValuesIterator<TEnumType> where TEnumType : Enum
        {
            private readonly List<string> enumNamesList;
            private readonly List<int> enumValuesList;
            public EnumValuesIterator()
            {
                enumNamesList = Enum.GetNames(typeof(TEnumType)).ToList();
                enumValuesList = Enum.GetValues(typeof(TEnumType)).ToEnumerable<int>().ToList();
            }

            public TEnumType GetNextEnumItem(TEnumType enumItem)
            {
                return CodeUtilities.GetNextEnumItem(enumNamesList, enumValuesList, enumItem);
            }
        }

        /// <summary>
        /// Parses ONE LINE of code to return true if the current item (this) is contained in the passed collection.
        /// </summary>
        /// <param name="item">Any item.</param>
        /// <param name="options">A collection of items.</param>
        /// <typeparam name="T">Supplied by compiler.</typeparam>
        public static bool IsOneOf<T>(this T item, params T[] options)
        {
            // Uses default equality. An empty options array gives false, and a null array throws.
            return options.Contains(item);
        }

        /// <summary>
        /// Gets the next enum value in the list
        /// Cycles back to the start after hitting the last value.
        /// CAN CAUSE GARBAGE COLLECTOR PROBLEMS, USE ENUM VALUE ITERATOR INSTEAD 
        /// </summary>
        public static TEnumType GetNextEnumItem<TEnumType>(TEnumType enumItem) where TEnumType : Enum
        {
            List<string> enumNamesList = Enum.GetNames(typeof(TEnumType)).ToList();
            List<int> enumValuesList = Enum.GetValues(typeof(TEnumType)).ToEnumerable<int>().ToList();
            return GetNextEnumItem(enumNamesList, enumValuesList, enumItem);
        }

        /// <summary>
        /// Names and values must come from the same enum in matching order, so that index i in one
        /// list pairs with index i in the other.
        /// </summary>
        private static TEnumType GetNextEnumItem<TEnumType>(List<string> enumNamesList, List<int> enumValuesList, TEnumType enumItem) where TEnumType : Enum
        {

            string nameOfCurrentEnumItem = Enum.GetName(typeof(TEnumType), enumItem);

            // A value with no defined name, such as a cast number, is returned unchanged.
            if(!enumNamesList.Contains(nameOfCurrentEnumItem))
            {
                return enumItem;
            }

            int indexOfCurrentEnumItem = enumNamesList.IndexOf(nameOfCurrentEnumItem);

            // Wraps around at the end: with values A=0, B=1 and C=2, C yields A.
            if (indexOfCurrentEnumItem == enumValuesList.Count - 1)
            {
                return (TEnumType) (object) enumValuesList[0];
            }

            return (TEnumType) (object) enumValuesList[indexOfCurrentEnumItem + 1];
        }
    }
}
