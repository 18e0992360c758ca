namespace Assets.Studio2.Scripts.Views.GraphView.ComputeShaders
{
	using Studio.Scripts.Jalvorix.UI;
	using global::Studio2.Scripts.Models.Sources.Graph;
	using global::Studio2.Scripts.Models.Sources.Graph.GraphSettings;
	using global::Studio2.Scripts.Views.GraphView.ComputeShaders;
    using System;
	using UnityEngine;
	using UnityEngine.UI;

    /// <summary>
    /// Base graph drawer for all type of graphs, unique to drawing graphs with the compute shader
    /// </summary>
    public abstract class BaseGraphDrawer : StudioUIBehavior, IThreadOwner
	{
		/// <summary>
		/// defines a delegate of the tooltip for elements
		/// </summary>
		/// <param name="value">a value to be transformed</param>
		/// <returns>the transformed value</returns>
		public delegate float TooltipDelegate(float value);

		/// <summary>
		/// When set, GetTooltip passes the sampled column height through this before formatting it.
		/// </summary>
		public TooltipDelegate tooltipFunction;
		/// <summary>
		/// Determines if the drawinging will use the zoom factor of the timeline to display the appropriate part
		/// </summary>
		[Tooltip("If this is true then the drawing will use the zoom factor of the timeline to display the appropriate part")]
        [SerializeField]
        protected bool isZoomable;

        [SerializeField]
        protected RawImage rawImage;

        protected RenderTexture texture;
        protected uint brushIDDraw;

        protected bool isTimeChangeEventHooked;
        protected bool hasDrawnThisFrame = false;

        public IRelativeBrush brush { get; private set; }
        public float horizontalZoomStart  { get; private set; }
        public uint index { get; private set; }

        protected IGraphSettings graphSettings => StudioUIManager.config.graphSettings;
        protected IUIScaler uiScaler => UIScaler.instance;
		/// <summary>
		/// A value for the input tooltip value
		/// Set these values to factor in the input value for the Tooltip, normally we want the whole value percentage
		/// before we display it, but some things (like base grahp config) gets modified based on scale, so we need 
		/// to factor it out here to display it correctly in the tooltip
		/// </summary>
		protected float inputTooltipScale = 1f;

		protected virtual void Awake()
        {
            rawImage = GetComponent<RawImage>();
            // Paired with the unsubscribe in OnDestroy, so a destroyed drawer stops getting
            // settings changes.
            graphSettings.onValueChanged += OnGraphSettingsValuesChanged;
		}

		private void Update()
        {
            // Cleared at the start of every frame so the per-frame draw flag never carries over
            // from the last frame.
            hasDrawnThisFrame = false;
            if (NeedsRedraw())
            {
                // Set before RefreshPainting so a redraw caused only by a brush RefreshID change
                // is handled as a forced refresh.
                shouldRefresh = true;
                RefreshPainting();
            }
        }

		protected virtual void OnDestroy()
		{
            graphSettings.onValueChanged -= OnGraphSettingsValuesChanged;
        }

		/// <summary>
		/// Sets the brush for this drawer
		/// </summary>
		/// <param name="newBrush">the brush to set</param>
		public void SetBrush(IRelativeBrush newBrush)
		{
			brush = newBrush; //can be null
			// Zero makes NeedsRedraw see a RefreshID mismatch unless the new brush reports zero.
			// With a null brush, only shouldRefresh can trigger a redraw.
			brushIDDraw = 0;
			RefreshPainting(); 
		}

		/// <summary>
		/// Sets the index to show in this drawer
		/// </summary>
		/// <param name="newIndex">a new number to display</param>
		public void SetIndex(uint newIndex)
		{
			// Compared before assigning, so setting the same index again does not repaint.
			bool shouldRefresh = index != newIndex;
			index = newIndex;
			if (shouldRefresh)
			{
				RefreshPainting();
			}
		}

        public void SetHorizontalZoomStart(float value)
        {
            // Ignored unless isZoomable. Only the flag is set; the repaint happens in the next
            // Update.
            if (isZoomable && horizontalZoomStart != value)
            {
                horizontalZoomStart = value;
                shouldRefresh = true;

            }
		}

        public float horizontalZoomEnd {  get; private set; } = 1f;

        public void SetHorizontalZoomEnd(float value)
        {
            if (isZoomable && horizontalZoomEnd != value)
            {
                horizontalZoomEnd = value;
                shouldRefresh = true;
            }
        }

		/// <summary>
		/// Raised whenever the graph settings changed anything at all
		/// </summary>
        protected void OnGraphSettingsValuesChanged(object sender, EventArgs e)
        {
            // Only flags the drawer; the repaint runs from the next Update rather than inside the
            // settings event.
            shouldRefresh = true;
        }

		protected abstract override void OnResizeMyTransform(Rect prevSize, Rect currSize);

        protected override void OnLateResizeMyTransform(Rect prevSize, Rect currSize)
        {
            // A resize repaints at once instead of waiting for Update.
            shouldRefresh = true;
            RefreshPainting();
        }

        protected bool NeedsRedraw()
        {
            // && binds tighter than ||, so this reads (brush set and RefreshID differs) or
            // shouldRefresh. shouldRefresh forces a redraw even with no brush.
            return brush != null && brushIDDraw != brush.RefreshID() || shouldRefresh;
        }

        public void SetNeedsRefresh()
        {
            shouldRefresh = true;
        }

        protected bool ReadyToPaint()
        {
            return brush != null && texture != null;
        }

		/// <summary>
		/// Gets the tooltip string for this drawer
		/// </summary>
		public string GetTooltip()
		{
			// Requires a brush. The mouse position is scaled first: a scale of 0.5 with the mouse
			// at 0.8 samples the column at 0.4. The result is shown with two decimals.
			if (tooltipFunction != null)
			{
				return tooltipFunction(brush.GetColumnHeight(index, inputTooltipScale * GetMouseXPercentage())).ToString("0.00");
			}
			return brush.GetColumnHeight(index, inputTooltipScale * GetMouseXPercentage()).ToString("0.00");
		}

		/// <summary>
		/// Lets us know whether this is still safe to use
		/// </summary>
		public bool isAlive { get; protected set; } = true;
        public bool Alive() => isAlive;
        protected bool shouldRefresh = true;

		/// <summary>
		/// Gets the drawing ready for redraw, called on update (before whatever May be drawn)
		/// </summary>
		public abstract void RefreshPainting();
    }
}
