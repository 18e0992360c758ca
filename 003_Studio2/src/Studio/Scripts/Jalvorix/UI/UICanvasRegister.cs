/*
 * Holds three lists: canvas scalers, studio canvases and the Unity Canvas of each studio canvas.
 * The lists are created in Awake and are null before it runs. Adds skip entries already present,
 * and removes ignore missing ones. UICanvasOrderController reorders canvasesUnity in place, so its
 * order need not match canvasesStudio.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Serilog;

namespace Studio.Scripts.Jalvorix.UI
{
    public class UICanvasRegister : MonoBehaviour
    {
        public List<StudioCanvasScaler> canvasScalers { get; private set; }
        public List<StudioCanvas> canvasesStudio { get; private set; }
        public List<Canvas> canvasesUnity { get; private set; }

        void Awake()
        {
            canvasScalers = new List<StudioCanvasScaler>();
            canvasesStudio = new List<StudioCanvas>();
            canvasesUnity = new List<Canvas>();
        }

        public void AddCanvasScaler(StudioCanvasScaler cs)
        {
            if (!canvasScalers.Contains(cs))
                canvasScalers.Add(cs);
        }

        public void RemoveCanvasScaler(StudioCanvasScaler cs)
        {
            canvasScalers.Remove(cs);
        }

        public void AddCanvas(StudioCanvas sc)
        {
            if (!canvasesStudio.Contains(sc))
                canvasesStudio.Add(sc);
            // Keyed on the Canvas itself, so two studio canvases that return the same Canvas share
            // one entry.
            if (!canvasesUnity.Contains(sc.GetCanvas()))
                canvasesUnity.Add(sc.GetCanvas());
        }

        public void RemoveCanvas(StudioCanvas sc)
        {
            if (canvasesStudio.Contains(sc))
                canvasesStudio.Remove(sc);
            if (canvasesUnity.Contains(sc.GetCanvas()))
                canvasesUnity.Remove(sc.GetCanvas());
        }
    }
}
