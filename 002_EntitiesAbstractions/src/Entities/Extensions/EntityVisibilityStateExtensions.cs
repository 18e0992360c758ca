using Entities.Helper.Enums;

namespace Entities.Extensions {
    public static class EntityVisibilityStateExtensions {
        public static bool IsHidden(this EntityVisibilityState state) => state == EntityVisibilityState.Hide;

        public static bool IsVisible(this EntityVisibilityState state) => !state.IsHidden();

        /// <summary>The state a visibility toggle goes to next: shown, then ghosted, then hidden, then shown.</summary>
        public static EntityVisibilityState GetNextState(this EntityVisibilityState state) => state switch {
            EntityVisibilityState.Default => EntityVisibilityState.Semi,
            EntityVisibilityState.Semi => EntityVisibilityState.Hide,
            _ => EntityVisibilityState.Default
        };
    }
}
