using Entities.Components.LiveInput;
using System;

namespace Entities.Animation.Constraints {
    /// <summary>On a face layer's action: the corrections its face capture gets.</summary>
    public class FaceCaptureConstraint : BaseConstraint {
        private FaceCorrectionConfiguration _configuration = FaceCorrectionConfiguration.DEFAULT;

        public event EventHandler onConfigurationChanged;

        /// <summary>The face capture device whose data the corrections apply to.</summary>
        public AnimatableComponentReference<FaceCaptureComponent> faceCaptureSource { get; set; }

        public FaceCorrectionConfiguration Configuration {
            get => _configuration;
            set {
                if (_configuration.Equals(value)) return;
                _configuration = value;
                onConfigurationChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
