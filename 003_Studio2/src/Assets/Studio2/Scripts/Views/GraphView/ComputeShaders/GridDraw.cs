/*
 * Shows the graph grid through a material on the RawImage instead of painting pixels. On refresh
 * it derives a horizontal offset, the zero-line position and the time and value spans from the
 * graph settings. It writes these into two vector properties of its own material copy. A resize
 * recreates the texture and requests a refresh.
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
    public class GridDraw : BaseGraphDrawer
    {
        [SerializeField]
        protected Material computePaint;
        private Serilog.ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<GridDraw>().WithUnityContext(this);
            // Replaces the serialized material with a copy, so property changes here affect only
            // this image and not the shared asset.
            computePaint = new Material(computePaint);
            rawImage.material = computePaint;
        }

        protected override void Start()
        {
            base.Start();
            try
            {
                OnResizeMyTransform(currentSize, currentSize);
                RefreshPainting();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to start GridDraw");
            }
        }

        protected override void OnDestroy()
        {
            isAlive = false;
        }

        public override void RefreshPainting()
        {
            if (!ReadyToPaint())
                return;
            if (!shouldRefresh)
                return;
            if (hasDrawnThisFrame)
            {
                shouldRefresh = true;
            }
            else
            {
                SetHorizontalZoomStart(graphSettings.minTime);
                SetHorizontalZoomEnd(graphSettings.maxTime);
                // Ranges narrower than 0.00001 are skipped and shouldRefresh stays set.
                if (Math.Abs(horizontalZoomStart - horizontalZoomEnd) < 0.00001f)
                    return;
                if (computePaint)
                {
                    // The zero line as a fraction of the height range, so -2 to 2 gives 0.5; it is
                    // passed negated as the Y component.
                    float zero = (0f - graphSettings.minHeight) / (graphSettings.maxHeight - graphSettings.minHeight);
                    // The range start measured in range widths: start 5 and end 15 give 0.5.
                    float offsetX = horizontalZoomStart / (horizontalZoomEnd - horizontalZoomStart);
                    computePaint.SetVector("Vector2_4aceac896a684a0d8059b7e069d0a47b", new Vector2(offsetX, -zero));
                    // Spans in time and value units; with 5 to 15 and -2 to 2 the second vector is
                    // (10, 4).
                    float zoomScale = horizontalZoomEnd - horizontalZoomStart;
                    float zoomScaleHeight = graphSettings.maxHeight - graphSettings.minHeight;
                    computePaint.SetVector("Vector2_05bb08af765a4b7880a16d4a7373ba05", new Vector2(zoomScale, zoomScaleHeight));
                    // Marked done only when a material exists; otherwise the request stays
                    // pending.
                    shouldRefresh = false;
                    hasDrawnThisFrame = true;
                }
            }
        }

        /// <summary>
        /// Same sizing as the curve drawer, rect times scale factor, but with point filtering and
        /// no random write.
        /// </summary>
        protected override void OnResizeMyTransform(Rect prevSize, Rect currSize)
        {
            float scaleFactor = uiScaler.GetScaleFactor();
            if (texture != null)
                texture.Release();
            texture = new RenderTexture((int) Mathf.Abs(currentSize.width * scaleFactor), (int) Mathf.Abs(currentSize.height * scaleFactor), 1)
            {
                format = RenderTextureFormat.ARGB32,
                filterMode = FilterMode.Point
            };
            texture.Create();
            rawImage.texture = texture;
            shouldRefresh = true;
        }
    }
}
