/*
 * Arranges the children of a container into left-to-right rows that wrap at the right padding,
 * repositioning them every LateUpdate in play mode and, through ExecuteAlways, in the editor. It
 * sets the container's LayoutElement minHeight to fit the rows used; with showOnlySingleLine it
 * instead deactivates every child that would fall onto a second row.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.LibraryView
{
	[ExecuteAlways]
	public class FlexRowsLayout : MonoBehaviour
	{
		#region INSPECTIONS

		[SerializeField] private int rowHeight;
		[SerializeField] private int horizontalSpacing;
		[SerializeField] private int verticalSpacing;
		[SerializeField] private int paddingLeft;
		[SerializeField] private int paddingRight;
		[SerializeField] private int paddingTop;
		[SerializeField] private int paddingBottom;

		#endregion

		#region MEMBERS

		private RectTransform containerRectTransform;
		private LayoutElement containerLayoutElement;

		#endregion

		#region OPTIONS

		[Header("Options")]
		[SerializeField] private bool showOnlySingleLine;

		#endregion


		#region INITIALISATIONS

		private void Awake()
		{
			containerRectTransform = this.gameObject.GetRectTransform();
			containerLayoutElement = GetComponent<LayoutElement>();
		}

		#endregion

		#region LIFECYCLE

		private void LateUpdate()
		{
			// Fetched lazily as well, since ExecuteAlways runs LateUpdate in the editor, where
			// these references may still be unset.
			if (containerRectTransform == null)
			{
				containerRectTransform = this.gameObject.GetRectTransform();
			}

			if (containerLayoutElement == null)
			{
				containerLayoutElement = GetComponent<LayoutElement>();
			}

			var containerWidth = containerRectTransform.rect.width;
			var numRows = 0;
			float xPosition = paddingLeft;
			float newXPosition = paddingLeft;
			var distanceFromPivotToOriginX = containerRectTransform.pivot.x * containerRectTransform.rect.width; //distance from Pivot to Origin in X
			var distanceFromPivotToOriginY = containerRectTransform.pivot.y * containerRectTransform.rect.height; //distance from Pivot to Origin in Y

			for (var i = 0; i < containerRectTransform.childCount; i++)
			{
				var childRT = containerRectTransform.GetChild(i).GetRectTransform();

				// In single-line mode inactive children are still visited, because this method
				// deactivated them and must reactivate them when room returns.
				if (!showOnlySingleLine && !childRT.gameObject.activeSelf)
				{
					continue;
				}

				//Adjust Vertical Position
				newXPosition += childRT.rect.width + horizontalSpacing;

				// Example: a container 300 wide, paddings 10, spacing 5, children 120 and 160:
				// newXPosition reaches 10 + 125 + 165 = 300 > 290, so the second child wraps to
				// paddingLeft with newXPosition 170.
				if (newXPosition > containerWidth - paddingRight)
				{
					xPosition = paddingLeft;
					newXPosition = childRT.rect.width + paddingLeft;
					numRows++;
				}

				if (showOnlySingleLine && numRows > 0)
				{
					childRT.gameObject.SetActive(false);
					continue;
				}
			
				childRT.gameObject.SetActive(true);

				// Positions are written in world space from the container's position, offset left
				// by pivot.x times width and down by rowHeight plus verticalSpacing per row below
				// paddingTop.
				childRT.transform.position = containerRectTransform.position;
				childRT.transform.position += new Vector3(xPosition - distanceFromPivotToOriginX, -numRows * rowHeight - verticalSpacing * numRows - paddingTop, 0);
				xPosition = newXPosition + horizontalSpacing;

				// Set inside the loop, so the value from the last child that reaches this line
				// wins; rows 0 and 1 with rowHeight 30 and paddings of 5 give 70.
				containerLayoutElement.minHeight = (numRows + 1) * rowHeight + paddingTop + paddingBottom;

			}
		}

		#endregion
	}
}
