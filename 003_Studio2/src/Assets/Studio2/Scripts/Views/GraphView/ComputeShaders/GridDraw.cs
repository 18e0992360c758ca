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
            this._logger = Entities.Abstractions.Helper.Logger.GetLogger<GridDraw>().WithUnityContext(this);
            computePaint = new Material(computePaint);
            this.rawImage.material = computePaint;
        }

        protected override void Start()
        {
            base.Start();
            try
            {
                this.OnResizeMyTransform(this.currentSize, this.currentSize);
                this.RefreshPainting();
            }
            catch (Exception ex)
            {
                this._logger.Error(ex, "Failed to start GridDraw");
            }
        }

        protected override void OnDestroy()
        {
            this.isAlive = false;
        }

        public override void RefreshPainting()
        {
            if (!this.ReadyToPaint())
                return;
            if (!this.shouldRefresh)
                return;
            if (this.hasDrawnThisFrame)
            {
                this.shouldRefresh = true;
            }
            else
            {
                this.SetHorizontalZoomStart(this.graphSettings.minTime);
                this.SetHorizontalZoomEnd(this.graphSettings.maxTime);
                if (Math.Abs(this.horizontalZoomStart - this.horizontalZoomEnd) < 0.00001f)
                    return;
                if (this.computePaint)
                {
                    float zero = (0f - this.graphSettings.minHeight) / (this.graphSettings.maxHeight - this.graphSettings.minHeight);
                    float offsetX = this.horizontalZoomStart / (this.horizontalZoomEnd - this.horizontalZoomStart);
                    computePaint.SetVector("Vector2_4aceac896a684a0d8059b7e069d0a47b", new Vector2(offsetX, -zero));
                    float zoomScale = this.horizontalZoomEnd - this.horizontalZoomStart;
                    float zoomScaleHeight = this.graphSettings.maxHeight - this.graphSettings.minHeight;
                    computePaint.SetVector("Vector2_05bb08af765a4b7880a16d4a7373ba05", new Vector2(zoomScale, zoomScaleHeight));
                    this.shouldRefresh = false;
                    this.hasDrawnThisFrame = true;
                }
            }
        }

        protected override void OnResizeMyTransform(Rect prevSize, Rect currSize)
        {
            float scaleFactor = this.uiScaler.GetScaleFactor();
            if (this.texture != null)
                this.texture.Release();
            this.texture = new RenderTexture((int) Mathf.Abs(this.currentSize.width * scaleFactor), (int) Mathf.Abs(this.currentSize.height * scaleFactor), 1)
            {
                format = RenderTextureFormat.ARGB32,
                filterMode = FilterMode.Point
            };
            this.texture.Create();
            this.rawImage.texture = this.texture;
            this.shouldRefresh = true;
        }
    }
}
