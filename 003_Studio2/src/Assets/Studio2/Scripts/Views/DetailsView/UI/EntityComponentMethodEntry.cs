/*
 * A UI entry that runs one component method by name. A method named exactly "Calibrate"
 * (case-sensitive) is rejected with NotSupportedException before anything runs. Every other name
 * calls the method's Execute.
 */
using System;
using Studio2.Scripts.Models.Sources;

namespace Studio2.Scripts.Views.DetailsView.UI
{
    public class EntityComponentMethodEntry : DataViewEntryWithProperty<ComponentMethod>
    {
        protected override string ViewName => value.Name;

        public void Execute()
        {
            if (methodName == "Calibrate")
            {
                throw new NotSupportedException("Actor calibration via EntityComponent methods is no longer supported as Kalman Reset must go through the WiFiManager.");
            }
            
            value.Execute();
        }

        public string methodName => value.Name;
    }
}
