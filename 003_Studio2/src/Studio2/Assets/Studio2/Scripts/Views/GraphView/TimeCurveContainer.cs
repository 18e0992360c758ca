/*
 * Wraps an animation curve with what the graph view needs to show it: a label, a plot colour, the
 * curve's runtime type, and observable visible and highlight flags.
 */
using Entities.Animation.AnimXCurves;
using System;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.GraphView
{
    public class TimeCurveContainer
    {
        public readonly IAnimationCurve curve;
        public string name;
        public string shortName => name;
        public Color graphColor = Color.white;
        public Type curveType;

        //Elements
        public readonly EventVariable<bool> visible = new EventVariable<bool>();
        public readonly EventVariable<bool> highlight = new EventVariable<bool>();

        public TimeCurveContainer(IAnimationCurve curve, string name)
        {
            this.curve = curve;
            this.name = name;

            // Hue ranges over 0–1 while saturation and value are pinned to 1, so auto-picked
            // colours are always fully saturated and bright, never grey or dark.
            var random = UnityEngine.Random.ColorHSV(0f, 1f, 1f, 1f, 1f, 1f);
            graphColor = random;
            // The type is captured once so views can branch on float versus quaternion curves; a
            // null curve throws here.
            curveType = curve.GetType();
        }

        public TimeCurveContainer(IAnimationCurve curve, string name, Color graphColor)
        {
            this.curve = curve;
            this.name = name;
            this.graphColor = graphColor;
            curveType = curve.GetType();
        }
    }
}
