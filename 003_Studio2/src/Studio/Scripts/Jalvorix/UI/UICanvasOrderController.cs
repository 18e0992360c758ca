/*
 * Singleton that assigns sorting orders to the canvases in UICanvasRegister. Canvases are grouped
 * into the placement layers BACK, MIDDLE_BACK, MIDDLE, MIDDLE_FRONT and FRONT. Within a layer they
 * keep their current sortingOrder sequence, and one active canvas is placed at the front or back
 * of its own layer. Positions are then written through ApplyCanvasOrder in steps of 10. AddCanvas
 * registers a canvas and re-sorts with the last studio canvas in the register in front.
 * RemoveCanvas only unregisters, so gaps remain until the next sort.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI
{
    public class UICanvasOrderController : MonoBehaviour
    {
        /// <summary>
        /// Static instance, set in Awake by the first surviving controller.
        /// </summary>
        public static UICanvasOrderController I;

        UICanvasRegister uICanvasRegister;

        void Awake()
        {
            if (FindObjectsOfType<UICanvasOrderController>().Length > 1)
            {
                Destroy(gameObject);
                return;
            }
            I = this;
            uICanvasRegister = FindObjectOfType<UICanvasRegister>();
        }

        public void BringToFront(StudioCanvas studioCanvas)
        {
            SortCanvasesAndApply(GetCanvases(), studioCanvas, ActiveCanvasPlacementInLayer.FRONT_OF_LAYER);
        }

        public void SendToBack(StudioCanvas studioCanvas)
        {
            SortCanvasesAndApply(GetCanvases(), studioCanvas, ActiveCanvasPlacementInLayer.BACK_OF_LAYER);
        }

        public void AddCanvas(StudioCanvas cs)
        {
            uICanvasRegister.AddCanvas(cs);
            SortCanvases();
        }

        public void RemoveCanvas(StudioCanvas cs)
        {
            uICanvasRegister.RemoveCanvas(cs);
        }

        [ContextMenu("SortCanvases")]
        public void SortCanvases()
        {
            var canvases = GetCanvases();
            if (canvases.Count > 0)
                SortCanvasesAndApply(canvases, uICanvasRegister.canvasesStudio[uICanvasRegister.canvasesStudio.Count - 1], ActiveCanvasPlacementInLayer.FRONT_OF_LAYER);
        }


        List<Canvas> GetCanvases()
        {
            // List.Sort works in place, so this sorts the register's own canvasesUnity list.
            // SortCanvasesAndApply then edits and refills that same list, which leaves the
            // register holding the new order.
            return QuickSortCanvasesBySortOrder(uICanvasRegister.canvasesUnity);
        }

        private List<Canvas> QuickSortCanvasesBySortOrder(List<Canvas> canvases)
        {
            // List.Sort is not stable, so canvases with equal sortingOrder may come out in either
            // order.
            canvases.Sort(delegate (Canvas a, Canvas b) { return a.sortingOrder.CompareTo(b.sortingOrder); });
            return canvases;
        }



        List<Canvas> SortCanvasesAndApply(List<Canvas> canvases, StudioCanvas activeStudioCanvas, ActiveCanvasPlacementInLayer activeCanvasPlacementInLayer = ActiveCanvasPlacementInLayer.FRONT_OF_LAYER)
        {
            var activeCanvas = activeStudioCanvas.GetCanvas();
            var activeCanvasStudioCanvas = activeStudioCanvas.thisCanvasPlacement;
            // The active canvas is taken out so that SortLayer can reinsert it at the chosen end
            // of its layer.
            canvases.Remove(activeCanvas);
            // FindAll keeps the sortingOrder sequence inside each layer and returns new lists, so
            // the Clear below leaves them intact.
            var canvasesBack = canvases.FindAll(a => a.GetComponent<StudioCanvas>().thisCanvasPlacement == StudioCanvas.CanvasPlacement.BACK);
            var canvasesMiddleBack = canvases.FindAll(a => a.GetComponent<StudioCanvas>().thisCanvasPlacement == StudioCanvas.CanvasPlacement.MIDDLE_BACK);
            var canvasesMiddle = canvases.FindAll(a => a.GetComponent<StudioCanvas>().thisCanvasPlacement == StudioCanvas.CanvasPlacement.MIDDLE);
            var canvasesMiddleFront = canvases.FindAll(a => a.GetComponent<StudioCanvas>().thisCanvasPlacement == StudioCanvas.CanvasPlacement.MIDDLE_FRONT);
            var canvasesFront = canvases.FindAll(a => a.GetComponent<StudioCanvas>().thisCanvasPlacement == StudioCanvas.CanvasPlacement.FRONT);
            canvases.Clear();
            // Layers are appended from back to front, so a later index means a larger order value.
            SortLayer(canvases, StudioCanvas.CanvasPlacement.BACK, canvasesBack, activeCanvas, activeCanvasStudioCanvas, activeCanvasPlacementInLayer);
            SortLayer(canvases, StudioCanvas.CanvasPlacement.MIDDLE_BACK, canvasesMiddleBack, activeCanvas, activeCanvasStudioCanvas, activeCanvasPlacementInLayer);
            SortLayer(canvases, StudioCanvas.CanvasPlacement.MIDDLE, canvasesMiddle, activeCanvas, activeCanvasStudioCanvas, activeCanvasPlacementInLayer);
            SortLayer(canvases, StudioCanvas.CanvasPlacement.MIDDLE_FRONT, canvasesMiddleFront, activeCanvas, activeCanvasStudioCanvas, activeCanvasPlacementInLayer);
            SortLayer(canvases, StudioCanvas.CanvasPlacement.FRONT, canvasesFront, activeCanvas, activeCanvasStudioCanvas, activeCanvasPlacementInLayer);

            // For example, with BACK [D] and MIDDLE [A(5), C(10), B(20)], BringToFront(C) builds
            // D, A, B, C and applies 0, 10, 20, 30. Null entries keep their slot index.
            for (int i = 0; i < canvases.Count; i++)
            {
                Canvas canvas = canvases[i];
                if (canvas != null)
                {
                    canvas.GetComponent<StudioCanvas>().ApplyCanvasOrder(i * 10);
                }
            }
            return canvases;
        }

        /// <summary>
        /// Appends one layer. The active canvas is added before the layer's canvases for
        /// BACK_OF_LAYER or after them for FRONT_OF_LAYER, but only when it belongs to this layer.
        /// </summary>
        void SortLayer(List<Canvas> canvasesList, StudioCanvas.CanvasPlacement currentLayer, List<Canvas> canvasesInLayer, Canvas activeCanvas, StudioCanvas.CanvasPlacement activeCanvasLayer, ActiveCanvasPlacementInLayer activeCanvasPlacementInLayer)
        {
            if (activeCanvasLayer == currentLayer && activeCanvasPlacementInLayer == ActiveCanvasPlacementInLayer.BACK_OF_LAYER)
                canvasesList.Add(activeCanvas);
            canvasesList.AddRange(canvasesInLayer);
            if (activeCanvasLayer == currentLayer && activeCanvasPlacementInLayer == ActiveCanvasPlacementInLayer.FRONT_OF_LAYER)
                canvasesList.Add(activeCanvas);
        }

        private enum ActiveCanvasPlacementInLayer
        {
            FRONT_OF_LAYER,
            BACK_OF_LAYER
        }
    }
}
