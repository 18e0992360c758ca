/*
 * Owns a list of profilers. Subscribing creates and adds one, each frame updates all of them, and
 * unsubscribing or destroying the component disposes them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DorvaTix
{
    /// <summary>Keeps the subscribed profilers and updates them each frame until they are unsubscribed.</summary>
    public class JalvorixProfilerManager : MonoBehaviour
    {
        private readonly List<IStudioProfiler> _profilers = new List<IStudioProfiler>();

        public T Subscribe<T>() where T : IStudioProfiler, new() => Subscribe(() => new T());

        /// <summary>Subscribes a profiler that needs constructor arguments.</summary>
        public T Subscribe<T>(System.Func<T> create) where T : IStudioProfiler
        {
            var profiler = create();
            _profilers.Add(profiler);
            return profiler;
        }

        public void Unsubscribe(IStudioProfiler profiler)
        {
            // Only a profiler still in the list is disposed, so a second unsubscribe does nothing.
            if (_profilers.Remove(profiler)) profiler.Dispose();
        }

        private void Update()
        {
            // The loop runs over a copy, so a profiler's update may unsubscribe profilers without
            // breaking it.
            foreach (IStudioProfiler profiler in _profilers.ToArray()) profiler.Update();
        }

        private void OnDestroy()
        {
            foreach (IStudioProfiler profiler in _profilers) profiler.Dispose();
            _profilers.Clear();
        }
    }
}
