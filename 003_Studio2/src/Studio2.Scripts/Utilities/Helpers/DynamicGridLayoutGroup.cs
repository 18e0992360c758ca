/*
 * Flows child RectTransforms into rows from left to right, starting a new row when the next child
 * plus the right padding would reach the container width. Each row is then aligned left, centred,
 * right or spread out. All the work happens in CalculateLayoutInputVertical. A first pass gives
 * each child a row, an x offset and an index in its row, and records each row's width and count. A
 * second pass places children from those records according to fitType, then reports a height from
 * the row count.
 */
namespace Assets.Studio2.Scripts.UI
{
    using JetBrains.Annotations;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    [UsedImplicitly]
    public class DynamicGridLayoutGroup : LayoutGroup
    {
        public Vector2 spacing;
        public FitType fitType;
        /// <summary>
        /// Cached RectTransforms of the children.
        /// Each a list of EntryProperties which is the row a cell is on and the position on said row
        /// </summary>
        List<EntryProperties> entries;
        /// <summary>
        /// List of the scaled width of each row with spacing included
        /// </summary>
        List<float> rowSize;
        /// <summary>
        /// List of how many cells are in each row
        /// </summary>
        List<int> entriesInRow;

        [Header("Preferences")]
        /// <summary>
        /// Each corresponding child element has a vertical height of this given amount
        /// </summary>
        [SerializeField]
        float elementVerticalSize;

        [SerializeField]
        private bool enableDynamicChildWidth;

        public override void CalculateLayoutInputVertical()
        {
            float width = rectTransform.rect.width;
            //Height is unused in this
            float height = rectTransform.rect.height;

            float xPos = padding.left;
            int positionX = 0;
            int row = 0;

            entries = new List<EntryProperties>();
            rowSize = new List<float>();
            rowSize.Add(0);

            entriesInRow = new List<int>();
            entriesInRow.Add(0);

            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform rect = rectChildren[i];

                if (enableDynamicChildWidth)
                {
                    // With dynamic width, each child is resized to its preferred width and a fixed
                    // height of 20 before it is measured.
                    rect.sizeDelta = new Vector2(LayoutUtility.GetPreferredWidth(rect), 20f);
                }

                // The candidate right edge includes the trailing spacing, so a row's recorded
                // width ends one spacing past its last child.
                float currentXPosition = xPos;
                currentXPosition += rect.rect.width;
                currentXPosition += spacing.x;

                // The first child always starts row 0, and a wrapped child always becomes the
                // first of a new row. So a child wider than the container still gets a row of its
                // own.
                if (positionX == 0)
                {
                    entriesInRow[row]++;
                    positionX += 1;
                }
                else if ((currentXPosition + padding.right) < width)
                {
                    positionX += 1;
                    entriesInRow[row]++;
                }
                else
                {
                    // Take width 300, padding 10 on each side, spacing 5 and children 100 wide.
                    // The first ends at 115, and the second at 220 (230 < 300). The third would
                    // end at 325 (335 is not < 300), so it wraps to row 1 ending at 115, giving
                    // row widths 220 and 115.
                    row += 1;
                    positionX = 1;
                    entriesInRow.Add(1);

                    xPos = padding.left;
                    currentXPosition = xPos;
                    currentXPosition += rect.rect.width;
                    currentXPosition += spacing.x;
                }

                if (row == rowSize.Count)
                {
                    rowSize.Add(-padding.left);
                }

                rowSize[row] = currentXPosition;

                // posX is stored relative to the left padding, and posInRow is zero-based.
                entries.Add(new EntryProperties(row, xPos - padding.left, positionX - 1));

                xPos = currentXPosition;

                SetChildAlongAxis(rect, 0, xPos); //rect, axisInt(0 == x, 1 == y), position
                SetChildAlongAxis(rect, 1, row * (rect.rect.height + spacing.y) + padding.top);
            }

            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform rect = rectChildren[i];

                float offset;
                switch (fitType)
                {
                    default:
                        break;

                    case FitType.Left:
                        SetChildAlongAxis(rect, 0, entries[i].posX + padding.left);
                        SetChildAlongAxis(rect, 1, entries[i].row * (rect.rect.height + spacing.y) + padding.top);

                        break;

                    case FitType.Centre:
                        // In the example, the first row's centre offset is (300 - 220) / 2 = 40,
                        // so its first child lands at 0 + 10 - 10 + 40 = 40.
                        offset = (width - rowSize[entries[i].row]) / 2f;
                        SetChildAlongAxis(rect, 0, entries[i].posX + padding.left - padding.right + offset);
                        SetChildAlongAxis(rect, 1, entries[i].row * (rect.rect.height + spacing.y) + padding.top);

                        break;

                    case FitType.Right:
                        // Right alignment shifts the example's first row by 300 - 220 = 80,
                        // putting its children at 90 and 195.
                        offset = width - rowSize[entries[i].row];
                        SetChildAlongAxis(rect, 0, entries[i].posX + padding.left + offset);
                        SetChildAlongAxis(rect, 1, entries[i].row * (rect.rect.height + spacing.y) + padding.top);

                        break;

                    case FitType.Flush:
                        // The leftover width is split among the gaps between children. The
                        // example's two-child row gets 80 for its one gap, so its second child
                        // moves to 105 + 10 + 80 = 195. A single-child row gets no offset.
                        offset = entriesInRow[entries[i].row] > 1
                            ? (width - rowSize[entries[i].row]) / (entriesInRow[entries[i].row] - 1)
                            : 0f;
                        SetChildAlongAxis(rect, 0, entries[i].posX + padding.left + offset * entries[i].posInRow);
                        SetChildAlongAxis(rect, 1, entries[i].row * (rect.rect.height + spacing.y) + padding.top);

                        break;
                }
            }

            // Height is the row count times elementVerticalSize plus one spacing.y per row,
            // without padding. Two rows of 32 with spacing 4 give 72.
            float minHeight = rowSize.Count * elementVerticalSize + spacing.y * rowSize.Count;
            SetLayoutInputForAxis(minHeight, minHeight, 0, 1);
            SetDirty();
        }

        /// <summary>
        /// Both setter passes are empty because positions are already applied during input
        /// calculation.
        /// </summary>
        public override void SetLayoutHorizontal()
        {
        }

        public override void SetLayoutVertical()
        {
        }

        private class EntryProperties
        {
            public int row;
            public float posX;
            public int posInRow;

            public EntryProperties(int _row, float _posX, int _posInRow)
            {
                row = _row;
                posX = _posX;
                posInRow = _posInRow;
            }
        }

        public enum FitType
        {
            Left,
            Centre,
            Right,
            Flush
        }
    }
}
