using System;

namespace Entities.Components {
    /// <summary>Something drawn in the viewport that can be shown or hidden.</summary>
    public class ViewObjectBaseComponent : EntityComponent {
        private bool _visible = true;

        public event EventHandler<bool> onVisibilityChanged;

        public bool Visible {
            get => _visible;
            set {
                if (SetProperty(ref _visible, value, nameof(Visible)))
                    onVisibilityChanged?.Invoke(this, value);
            }
        }
    }
}
