/*
 * Lays out the children of a UI container left to right in wrapped rows, caps the number of rows,
 * and hides whatever does not fit behind an ellipsis button. Update recomputes the layout every
 * frame. It walks the children in sibling order and opens a new row when the next child would
 * cross the right padding. When all remaining children fit in one row, that row is centered. Each
 * shown child is placed relative to the container's pivot. Children past maxRows are deactivated
 * and recorded in hiddenViews and the public hiddenValues list. ShowHiddenElementsPopup opens a
 * floating panel, and subclasses fill it in OnFloatingPanelHookOpened.
 */
using System.Collections.Generic;
using Entities.Abstractions.Generics;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.DependencyInjection;
using StudioRuntimes.FileAPI.Team;
using UnityEngine;
using UnityEngine.UI;
using ITeamAPI = StudioRuntimes.FileAPI.Team.ITeamAPI;
using FloatingPanel = Jalvorix.Smartsuit.Studio.FloatingPanel;

namespace Studio2.Scripts.Views.LibraryView
{
	public abstract class BaseFlexRowsLayout<FilterView, ValueType> : MonoBehaviour
		where FilterView : ToggleableElementForDynamicLayoutView<ValueType>
		where ValueType : class
	{
		private RectTransform containerRectTransform;

		[SerializeField] private int rowHeight;
		[SerializeField] private int horizontalSpacing;
		[SerializeField] private int verticalSpacing;
		[SerializeField] private int paddingLeft;
		[SerializeField] private int paddingRight;
		[SerializeField] private int paddingTop;
		[SerializeField] private int paddingBottom;
		[SerializeField] private LayoutElement containerLayoutElement;

		[Header("References")]
		[SerializeField] private GameObject ellipsisButton;

		[SerializeField] private FloatingPanelHookOnRequest floatingPanelHook;

		[Header("Options")]
		[SerializeField] private int maxRows;
		[SerializeField] private bool middleAlign;

		/// <summary>
		/// Values of the children currently hidden by the row limit, kept in step with hiddenViews
		/// with one entry per hidden child.
		/// </summary>
		public readonly EventList<ValueType> hiddenValues = new EventList<ValueType>();
		/// <summary>
		/// Maps each hidden child object to its FilterView so it can be restored, and its value
		/// removed, once it fits again; the ContainsKey checks stop repeated per-frame calls from
		/// adding a child twice.
		/// </summary>
		private Dictionary<GameObject, FilterView> hiddenViews = new Dictionary<GameObject, FilterView>();
		[StudioInject(StudioInjectionKey.TeamAPI)] private ITeamAPI teamAPI;

		/// <summary>
		/// Relies on floatingPanelHook being assigned and teamAPI being injected before Awake runs,
		/// since both are dereferenced here.
		/// </summary>
		protected void Awake()
		{
			containerRectTransform = gameObject.GetRectTransform();

			floatingPanelHook.onPanelOpened += FloatingPanelHook_onPanelOpened;
			teamAPI.onTeamChanged += Studio_onTeamChanged;
		}

		protected void OnDestroy()
		{
			floatingPanelHook.onPanelOpened -= FloatingPanelHook_onPanelOpened;
			teamAPI.onTeamChanged -= Studio_onTeamChanged;
		}

		protected void Update()
		{
			// Set during a row's look-ahead scan to the last child that fits; the ellipsis button
			// is placed just to its right.
			RectTransform lastChildRT = null;

			var containerWidth = containerRectTransform.rect.width;
			float latestCellsPosition = paddingLeft;
			float nextCellsPosition = paddingLeft;
			var distanceFromPivotToOriginX =
				containerRectTransform.pivot.x * containerRectTransform.rect.width; //distance from Pivot to Origin in X
			var
				distanceFromPivotToOriginY =
					containerRectTransform.pivot.y *
					containerRectTransform.rect.height; //distance from Pivot to Origin in Y
			var foundPartialChilds = true;
			var hasHiddenViews = false;
			// Once false it stays false for the rest of the pass, so every child after the first
			// one that would open row maxRows+1 is hidden.
			var canShowNewCell = true;

			// Starts at -1 so the first child, forced onto a new row by the i == 0 test, lands in
			// row 0.
			var currentRow = -1;
			for (var i = 0; i < containerRectTransform.childCount; i++)
			{
				var child = containerRectTransform.GetChild(i);
				if (child == ellipsisButton.transform)
				{
					continue;
				}

				var childRT = child.GetRectTransform();

				//Adjust Vertical Position
				if (i == 0 || nextCellsPosition + childRT.rect.width + horizontalSpacing > containerWidth - paddingRight)
				{
					// Example: with maxRows 2, rows 0 and 1 may be opened; a third wrap takes the
					// else branch and hides the remaining children.
					if (currentRow < maxRows - 1)
					{
						currentRow++;
						latestCellsPosition = paddingLeft;
						nextCellsPosition = latestCellsPosition;
						foundPartialChilds = true;
						var tempFullWidthFilters = 0f;
						// Looks ahead from this child to the end, summing widths plus spacing; if
						// they all fit within the full container width, this row is the last one
						// and gets centered.
						for (int j = i; j < containerRectTransform.childCount; j++)
						{
							var child1 = containerRectTransform.GetChild(j);
							if (child1 == ellipsisButton.transform)
							{
								continue;
							}

							var temporalFilterView = child1.GetRectTransform().rect.width;

							if (tempFullWidthFilters + temporalFilterView + horizontalSpacing > containerWidth)
							{
								foundPartialChilds = false;
								break;
							}
							else
							{
								tempFullWidthFilters += temporalFilterView + horizontalSpacing;
								lastChildRT = child1.GetRectTransform();
							}
						}

						if (foundPartialChilds)
						{
							// Centering example: a container 400 wide, two remaining children 80
							// and 100 wide, spacing 10: the total is 90 + 110 = 200, so the row
							// starts at 400/2 - 200/2 = 100.
							latestCellsPosition = nextCellsPosition = containerWidth / 2f - tempFullWidthFilters / 2f;
						}
					}
					else
					{
						canShowNewCell = false;
					}
				}

				if (canShowNewCell)
				{
					// nextCellsPosition advances by width plus spacing before placement, and
					// latestCellsPosition is then set to it plus spacing again, so consecutive
					// cells start their width plus twice horizontalSpacing apart; only
					// nextCellsPosition feeds the wrap test.
					nextCellsPosition += childRT.rect.width + horizontalSpacing;

					UpdateHiddenElementsDictionary(childRT.gameObject, true);

					// Offsets are built from the container's own anchoredPosition. x subtracts
					// pivot.x times width so padding counts from the left edge, and y steps down
					// by rowHeight plus verticalSpacing per row below paddingTop. Example: row 2,
					// rowHeight 30, verticalSpacing 4, paddingTop 5 gives y = -(60 + 8) - 5 = -73.
					childRT.anchoredPosition = containerRectTransform.anchoredPosition;
					childRT.anchoredPosition +=
						new Vector2(latestCellsPosition - distanceFromPivotToOriginX,
							-currentRow * rowHeight - verticalSpacing * currentRow - paddingTop);
					latestCellsPosition = nextCellsPosition + horizontalSpacing;
				}
				else
				{
					UpdateHiddenElementsDictionary(childRT.gameObject, false);
					hasHiddenViews = true;
				}
			}

			// The ellipsis is moved to the last sibling so it follows all cells; the loop skips it
			// explicitly so it never takes a slot.
			SetEllipsisButtonState(hasHiddenViews, lastChildRT);

			// The height covers every opened row plus both paddings and one verticalSpacing: two
			// rows of 30 with paddingTop 5, verticalSpacing 4 and paddingBottom 5 give 74.
			containerLayoutElement.preferredHeight = (currentRow + 1) * rowHeight + paddingTop + verticalSpacing + paddingBottom;
		}

		public void ShowHiddenElementsPopup()
		{
			floatingPanelHook.GrabControl();
		}


		/// <summary>
		/// If no look-ahead found a fitting child, lastChildRect is null and the button keeps its
		/// previous position; only its visibility changes.
		/// </summary>
		private void SetEllipsisButtonState(bool visibility, RectTransform lastChildRect)
		{
			if (lastChildRect != null)
			{
				ellipsisButton.transform.GetRectTransform().anchoredPosition = lastChildRect.anchoredPosition +
				                                                new Vector2(horizontalSpacing + lastChildRect.rect.width, 0);
			}

			ellipsisButton.SetActive(visibility);
			ellipsisButton.transform.SetAsLastSibling();
		}

		/// <summary>
		/// Activates or deactivates the child and keeps hiddenViews, hiddenValues and the view's
		/// layout-visibility flag in agreement; each non-ellipsis child that gets hidden must carry
		/// a FilterView component.
		/// </summary>
		private void UpdateHiddenElementsDictionary(GameObject gameObject, bool newVisibilityState)
		{
			gameObject.SetActive(newVisibilityState);

			if (newVisibilityState == true)
			{
				if (hiddenViews.ContainsKey(gameObject))
				{
					hiddenValues.Remove(hiddenViews[gameObject].value);
					hiddenViews[gameObject].SetVisibilityStateInHorizontalLayout(true);
					hiddenViews.Remove(gameObject);
				}
			}
			else
			{
				if (hiddenViews.ContainsKey(gameObject) == false)
				{
					var filterView = gameObject.GetComponent<FilterView>();
					filterView.SetVisibilityStateInHorizontalLayout(false);
					hiddenViews.Add(gameObject, filterView);
					hiddenValues.Add(filterView.value);
				}
			}
		}

		protected abstract void OnFloatingPanelHookOpened(FloatingPanel floatingPanel);

		#region Event Handlers

		private void FloatingPanelHook_onPanelOpened(object sender, FloatingPanel floatingPanel)
		{
			OnFloatingPanelHookOpened(floatingPanel);
		}

		#endregion

		/// <summary>
		/// Drops the hidden bookkeeping on a team change without touching the child objects; the
		/// next Update re-adds any child still beyond the row limit.
		/// </summary>
		private void Studio_onTeamChanged(object sender, TeamChangedEventArgs args)
		{
			hiddenValues.Clear();
			hiddenViews.Clear();
		}
	}
}
