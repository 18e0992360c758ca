namespace Entities.Animation.Actions {
    /// <summary>The key under which an action knows one of the animatables it drives.</summary>
    public class AnimatableReferenceKey {
        public string Key { get; }

        public AnimatableReferenceKey(string key) {
            Key = key;
        }
    }
}
