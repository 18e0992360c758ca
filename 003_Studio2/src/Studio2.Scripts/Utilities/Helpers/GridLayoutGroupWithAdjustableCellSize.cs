/*
 * Extends Unity's GridLayoutGroup with public methods that change cell size and spacing at
 * runtime. The square shortcuts use one number for both axes, so 64 gives 64 by 64.
 */
namespace Assets.Studio2.Scripts.UI
{
    using JetBrains.Annotations;
    using UnityEngine;
    using UnityEngine.UI;

    [UsedImplicitly]
    public class GridLayoutGroupWithAdjustableCellSize : GridLayoutGroup
    {
        public void SetCellSizeSquare(float newSideSize)
        {
            SetCellSize(new Vector2(newSideSize, newSideSize));
        }

        public void SetCellSpacingSquare(float newCellSpacing)
        {
            SetCellSpacing(new Vector2(newCellSpacing, newCellSpacing));
        }

        public void SetCellSize(Vector2 newSize)
        {
            cellSize = newSize;
        }

        public void SetCellSpacing(Vector2 newSpacing)
        {
            spacing = newSpacing;
        }
    }


}
