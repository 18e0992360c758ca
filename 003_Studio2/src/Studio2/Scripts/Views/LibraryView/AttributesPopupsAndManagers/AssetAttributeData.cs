/*
 * Holds the name and kind of a collection or tag attribute, together with counts that tell how
 * many of the currently selected assets carry it.
 */
namespace Studio2.Scripts.Views.LibraryView.AttributesPopupsAndManagers
{
    /*--------------------------------AssetAttributeData COMPONENT-------------------------------
    -Stores occurences data for library attributes(collections and tags)
    -Stores attribute name(custom string by studio user)
    -Stores occurences and total number of selected assets -> AttributeOccurences.cs
     ------------------------------------------------------------------------------------------------------ */
    public class AssetAttributeData
    {
        public enum LibraryAssetAttributeType { collection, tag }

        public string attributeName { get; private set; }
        public LibraryAssetAttributeType attributeType { get; private set; }
        public AttributeOccurences occurences = new AttributeOccurences();

        public AssetAttributeData(string attributeName, LibraryAssetAttributeType attributeType)
        {
            this.attributeName = attributeName;
            this.attributeType = attributeType;
        }
    }

    /// <summary>
    /// Both counts are set from outside; nothing here keeps occurencesInSelected between zero and
    /// totalNumberOfSelected.
    /// </summary>
    public class AttributeOccurences
    {
        public int occurencesInSelected { get; private set; } = 0;
        public int totalNumberOfSelected { get; private set; } = 0;

        public enum SelectionState { notSelected, partiallySelected, selected } //0,1,2

        public void SetTotalSelectedAssetsNumber(int selectedNumber)
        {
            totalNumberOfSelected = selectedNumber;
        }

        /// <summary>
        /// Adds to the current count, so a negative number lowers it.
        /// </summary>
        public void RaiseAttributeOccurencesBy(int numberToAdd)
        {
            SetAttributeOccurencesNumber(occurencesInSelected + numberToAdd);
        }

        public void SetAttributeOccurencesNumber(int occurencesNumber)
        {
            occurencesInSelected = occurencesNumber;
        }

        /// <summary>
        /// Zero occurrences always gives notSelected, even when nothing is selected. With 5
        /// selected assets, 2 occurrences gives partiallySelected and 5 gives selected; any count
        /// at or above the total, such as 6 of 5, also gives selected.
        /// </summary>
        public SelectionState GetSelectionState()
        {
            if(occurencesInSelected == 0) return SelectionState.notSelected;
            if(occurencesInSelected < totalNumberOfSelected) return SelectionState.partiallySelected;
            else return SelectionState.selected;
        }
    }
}
