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
        [SerializeField]
        protected DrawingColumnsCompute computePaint;
        [SerializeField]
        private Color32 backgroundColor;
        [SerializeField]
        private Color32 keyColor = Color.white;

        private ThreadQueue pool;
        private Serilog.ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            this._logger = Entities.Abstractions.Helper.Logger.GetLogger<GraphCurvesDrawer>().WithUnityContext(this);
        }

        protected override void Start()
        {
            base.Start();
            try
            {
                this.pool = ThreadQueue.Create(this);
                this.OnResizeMyTransform(this.currentSize, this.currentSize);
                this.RefreshPainting();
            }
            catch (Exception ex)
            {
                this._logger.Error(ex, "Failed to start curves drawer");
            }
        }

        protected override void OnDestroy()
        {
            if (this.pool)
                this.pool.Dispose();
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
                if (Math.Abs(this.horizontalZoomStart - this.horizontalZoomEnd) < 0.000100000002118904)
                    return;
                if (this.computePaint)
                    this.InvokeDrawingTask(this.horizontalZoomStart, this.horizontalZoomEnd);
            }
        }
        
        private void InvokeDrawingTask(float zoomedStart, float zoomedEnd)
        {
            var colors = new UnityEngine.Color[this.texture.width];
            var heights = new float[this.texture.width];
            var keys = new bool[this.texture.width];
            ThreadedTask task1 = new ThreadedTask();
            int textureWidth = this.texture.width;
            float zeroHeight = (0f - this.graphSettings.minHeight) / (this.graphSettings.maxHeight - this.graphSettings.minHeight);
            task1.action = () =>
            {
                this.brush.UpdateKeyTimes();
                for (int index1 = 0; index1 < textureWidth; ++index1)
                {
                    float relativeColumnTime = index1 * 1f / textureWidth;
                    float columnTime = zoomedStart + relativeColumnTime * (zoomedEnd - zoomedStart);
                    colors[index1] = this.brush.GetColumnColor(this.index, columnTime);
                    heights[index1] = this.brush.GetColumnHeight(this.index, columnTime);
                    heights[index1] = (heights[index1] - this.graphSettings.minHeight) / (this.graphSettings.maxHeight - this.graphSettings.minHeight);
                    keys[index1] = false;
                }
            };
            task1.callback = () =>
            {
                this.computePaint.PaintColumnTexture(this.texture, colors, heights, keys, this.backgroundColor, this.keyColor, this.brush.UseFilling(), 0, zeroHeight);
            };
            this.pool.ClearUnserved();
            this.pool.AssignTask(task1);
            this.brushIDDraw = this.brush.RefreshID();
            this.shouldRefresh = false;
            this.hasDrawnThisFrame = true;
        }

        public void SetGraphVisibility(bool visibility)
        {
            this.rawImage.gameObject.SetActive(visibility);
        }

        protected override void OnResizeMyTransform(Rect prevSize, Rect currSize)
        {
            float scaleFactor = this.uiScaler.GetScaleFactor();
            if (this.texture != null)
                this.texture.Release();
            this.texture = new RenderTexture((int) Mathf.Abs(this.currentSize.width * scaleFactor), (int) Mathf.Abs(this.currentSize.height * scaleFactor), 1)
            {
                format = RenderTextureFormat.ARGB32,
                filterMode = FilterMode.Bilinear,
                enableRandomWrite = true
            };
            this.texture.Create();
            this.rawImage.texture = this.texture;
            this.shouldRefresh = true;
        }
    }
}
