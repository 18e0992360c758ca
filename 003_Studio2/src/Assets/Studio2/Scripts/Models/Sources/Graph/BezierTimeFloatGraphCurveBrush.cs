/*
 * Brush that draws a float curve by evaluating it at each column's time. Its constructor sets name
 * before deriving componentName and shortName from it, then copies the container's color.
 */
using Assets.Studio2.Scripts.Views.GraphView;
using Entities;
using Entities.Animation;
using EntityTypes;
using Studio2.Scripts.Views.GraphView;
using Studio2.Scripts.Views.GraphView.UI;

namespace Studio2.Scripts.Models.Sources.Graph
{
    [System.Serializable]
    public class BezierTimeFloatGraphCurveBrush : BaseGraphCurveBrush, IRelativeBrush, System.IDisposable
    {
        public BezierTimeFloatGraphCurveBrush(TimeCurveContainer curveContainer)
        {
            this.curveContainer = curveContainer;
            this.name = curveContainer.name;
            this.componentName = GetComponentName();
            this.shortName = GetShortName();
            AssignColorToGraphBrush();
            
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The column index is ignored; relativeColumn is passed on as the curve time.
        /// </summary>
        public override float GetColumnHeight(uint index, float relativeColumn)
        {
            return GetFloatValue(relativeColumn);
        }

        /// <summary>
        /// Evaluates the curve at the given time through TimeLong; a result that is not a float is
        /// drawn as 0.
        /// </summary>
        public float GetFloatValue(float time)
        {
            if (curve.Evaluate(new TimeLong(time)) is float value)
                return value;
            return 0;
        }

        public override int GetKeyIndex(GraphKey key)
        {
            return key.keyInfo.index;
        }

        void Curve_onAttributeChanged(object sender, GraphKey e)
        {
            DirtyBrush();
        }
    }
}
