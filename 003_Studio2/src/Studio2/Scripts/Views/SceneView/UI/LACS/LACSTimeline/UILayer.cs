/*
 * Plain mutable data holder for one timeline layer: its name, capture source, id, colour tag, time
 * range and locomotion flags. All of these are set through the constructor. clipTimeStart and
 * clipTimeEnd are not set there and keep their default value until a caller assigns them.
 */
using System;

using Entities.Helper;

using EntityTypes;

using Studio2.Scripts.UI.ColorManagement;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public class UILayer
    {
        public string name;
        public string captureSource;

        public Guid guid;

        public TimeRangeLong range;

        /// <summary>
        /// These fields are separate from range and are not set by the constructor.
        /// </summary>
        public TimeLong clipTimeStart;
        public TimeLong clipTimeEnd;

        public StudioColorTags layerColor;

        public bool hasAnyLocomotionFilter;
        public bool hasLocomotionFilter;
        public bool isLocomotionOn;

        public UILayer(string name, string captureSource, Guid guid, StudioColorTags layerColor, TimeRangeLong range,
            bool hasAnyLocomotionFilter, bool hasLocomotionFilter, bool isLocomotionOn)
        {
            this.name = name;
            this.captureSource = captureSource;
            this.guid = guid;
            this.layerColor = layerColor;
            this.range = range;
            this.hasAnyLocomotionFilter = hasAnyLocomotionFilter;
            this.hasLocomotionFilter = hasLocomotionFilter;
            this.isLocomotionOn = isLocomotionOn;
        }
    }
}
