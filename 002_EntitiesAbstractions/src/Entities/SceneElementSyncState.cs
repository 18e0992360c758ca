using System.Runtime.CompilerServices;

namespace Entities {
    /// <summary>How far a scene element's copy on the server has come: an element the scene did not send (loaded with
    /// the world) counts as synced; one being sent is syncing until it completes, and fails if its sending stops
    /// before it completes.</summary>
    public static class SceneElementSyncState {
        private enum State { Syncing, Complete, Failed }

        private static readonly ConditionalWeakTable<ISceneElement, StrongBox<State>> s_states = new();

        public static void SetIsSyncing(this ISceneElement element, bool isSyncing) {
            if (isSyncing) s_states.AddOrUpdate(element, new StrongBox<State>(State.Syncing));
            else if (s_states.TryGetValue(element, out var box) && box.Value == State.Syncing) box.Value = State.Failed;
        }

        public static void SetSyncingComplete(this ISceneElement element) =>
            s_states.AddOrUpdate(element, new StrongBox<State>(State.Complete));

        public static bool IsSyncingComplete(this ISceneElement element) =>
            !s_states.TryGetValue(element, out var box) || box.Value == State.Complete;

        extension(ISceneElement element) {
            public bool isSyncingFailed => s_states.TryGetValue(element, out var box) && box.Value == State.Failed;
        }
    }
}
