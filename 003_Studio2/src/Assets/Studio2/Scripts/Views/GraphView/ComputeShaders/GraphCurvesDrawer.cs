/*
 * Draws a brush's curve as a column texture shown in the RawImage. Each refresh samples the brush
 * once per texture column across the current time range and normalizes each height to the graph's
 * min and max. Sampling runs as the action of a ThreadedTask queued on a ThreadQueue, and the
 * task's callback does the GPU paint through DrawingColumnsCompute. A resize recreates the texture
 * with random write enabled and sets shouldRefresh, which the next RefreshPainting consumes.
 */
using System;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.GraphView.ComputeShaders;
using Entities.Abstractions.Helper;
using Serilog;
using Studio2.Scripts.Models.Sources;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.GraphView.ComputeShaders
{
    [RequireComponent(typeof(RawImage))]
    public class GraphCurvesDrawer : BaseGraphDrawer
    {
        /// <summary>
        /// Compute asset used in the task callback; while it is unassigned, RefreshPainting queues
        /// nothing.
        /// </summary>
        [SerializeField]
        protected DrawingColumnsCompute computePaint;
        [SerializeField]
        private Color32 backgroundColor;
        [SerializeField]
        private Color32 keyColor = Color.white;

        /// <summary>
        /// Created in Start and disposed in OnDestroy; InvokeDrawingTask relies on it having been
        /// created.
        /// </summary>
        private ThreadQueue pool;
        private Serilog.ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<GraphCurvesDrawer>().WithUnityContext(this);
        }

        protected override void Start()
        {
            base.Start();
            try
            {
                pool = ThreadQueue.Create(this);
                // Builds the first texture from the current rect, which also sets shouldRefresh so
                // the RefreshPainting call below can draw.
                OnResizeMyTransform(currentSize, currentSize);
                RefreshPainting();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to start curves drawer");
            }
        }

        protected override void OnDestroy()
        {
            if (pool)
                pool.Dispose();
            isAlive = false;
        }

        public override void RefreshPainting()
        {
            if (!ReadyToPaint())
                return;
            if (!shouldRefresh)
                return;
            // A second request in the same frame is not drawn now; shouldRefresh stays set so a
            // later call can draw it.
            if (hasDrawnThisFrame)
            {
                shouldRefresh = true;
            }
            else
            {
                SetHorizontalZoomStart(graphSettings.minTime);
                SetHorizontalZoomEnd(graphSettings.maxTime);
                // A time range narrower than 0.0001 is skipped and shouldRefresh remains set.
                if (Math.Abs(horizontalZoomStart - horizontalZoomEnd) < 0.000100000002118904)
                    return;
                if (computePaint)
                    InvokeDrawingTask(horizontalZoomStart, horizontalZoomEnd);
            }
        }
        
        private void InvokeDrawingTask(float zoomedStart, float zoomedEnd)
        {
            // Both closures capture these arrays: the action fills them and the callback reads
            // them, so each task owns a separate set.
            var colors = new UnityEngine.Color[texture.width];
            var heights = new float[texture.width];
            var keys = new bool[texture.width];
            ThreadedTask task = new ThreadedTask();
            // The width is read once here so the sampling loop matches the length the arrays were
            // made with.
            int textureWidth = texture.width;
            // Normalized position of the value 0 within the height range; with minHeight -2 and
            // maxHeight 2 it is 0.5.
            float zeroHeight = (0f - graphSettings.minHeight) / (graphSettings.maxHeight - graphSettings.minHeight);
            task.action = () =>
            {
                brush.UpdateKeyTimes();
                for (int column = 0; column < textureWidth; ++column)
                {
                    // Columns map linearly onto the zoom range: with width 200 and range 0 to 10,
                    // column 50 gives 0.25 and time 2.5.
                    float relativeColumnTime = column * 1f / textureWidth;
                    float columnTime = zoomedStart + relativeColumnTime * (zoomedEnd - zoomedStart);
                    colors[column] = brush.GetColumnColor(index, columnTime);
                    heights[column] = brush.GetColumnHeight(index, columnTime);
                    // Same normalization as zeroHeight: a value of 1 in the range -2 to 2 becomes
                    // 0.75.
                    heights[column] = (heights[column] - graphSettings.minHeight) / (graphSettings.maxHeight - graphSettings.minHeight);
                    keys[column] = false;
                }
            };
            task.callback = () =>
            {
                computePaint.PaintColumnTexture(texture, colors, heights, keys, backgroundColor, keyColor, brush.UseFilling(), 0, zeroHeight);
            };
            pool.ClearUnserved();
            pool.AssignTask(task);
            brushIDDraw = brush.RefreshID();
            // Clearing shouldRefresh and setting hasDrawnThisFrame makes later RefreshPainting
            // calls return early until one of those flags changes.
            shouldRefresh = false;
            hasDrawnThisFrame = true;
        }

        public void SetGraphVisibility(bool visibility)
        {
            rawImage.gameObject.SetActive(visibility);
        }

        protected override void OnResizeMyTransform(Rect prevSize, Rect currSize)
        {
            // Texture size is the rect times the UI scale factor, so a 400x100 rect at 1.5 becomes
            // 600x150, truncated to whole pixels.
            float scaleFactor = uiScaler.GetScaleFactor();
            // The previous texture is released before it is replaced so its GPU memory is freed.
            if (texture != null)
                texture.Release();
            // Uses currentSize, which StudioUIBehavior.LateUpdate has already set to the new rect;
            // enableRandomWrite is required because PaintColumnTexture throws without it.
            texture = new RenderTexture((int) Mathf.Abs(currentSize.width * scaleFactor), (int) Mathf.Abs(currentSize.height * scaleFactor), 1)
            {
                format = RenderTextureFormat.ARGB32,
                filterMode = FilterMode.Bilinear,
                enableRandomWrite = true
            };
            texture.Create();
            rawImage.texture = texture;
            shouldRefresh = true;
        }
    }
}
