// Stands in for Unity's player loop: the host (the example, a test) calls Tick or RunFrames; each frame
// runs Start (once), Update, what was posted to the main thread's context, the coroutines, LateUpdate, OnGUI, the UI
// layout, the end-of-frame coroutines and the pending destroys of every active and enabled behaviour, in that order.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        static readonly List<Component> running = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();

        /// <summary>Seconds each frame lasts on the game clock.</summary>
        public static float FrameSeconds { get; set; } = 1f / 60f;

        internal static void Register(Component c) { if (!running.Contains(c)) running.Add(c); }
        internal static void Unregister(Component c)
        {
            running.Remove(c);
            if (c is MonoBehaviour m && !c.gameObject.activeInHierarchy) StopCoroutines(m);
        }
        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(co => co.Owner == owner).ToList()) co.Stop();
        }

        /// <summary>Runs one frame.</summary>
        public static void Tick()
        {
            Time.Advance(FrameSeconds);
            foreach (var c in running.ToList().Where(c => !c.started && running.Contains(c)))
            {
                c.started = true;
                c.Send("Start");
            }
            Each("Update");
            UnitySynchronizationContext.ExecutePending();
            foreach (var co in coroutines.ToList().Where(co => !co.endOfFrame && !co.done && co.Ready)) co.Step();
            Each("LateUpdate");
            Each("OnGUI");
            UI.LayoutRebuilder.RebuildDirty();
            foreach (var co in coroutines.ToList().Where(co => co.endOfFrame && !co.done)) co.Step();
            foreach (var o in pendingDestroy.ToList()) Object.DestroyNow(o);
            pendingDestroy.Clear();
        }

        static void Each(string message)
        {
            foreach (var c in running.ToList())
                if (running.Contains(c) && c.started) c.Send(message);
        }

        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++) Tick();
        }

        /// <summary>Runs frames until the condition holds; false if it still does not after maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 1000)
        {
            for (int i = 0; i < maxFrames && !condition(); i++) Tick();
            return condition();
        }
    }

    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        internal static int frameCount;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime => deltaTime;
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Advance(float seconds)
        {
            frameCount++;
            deltaTime = seconds;
            time += seconds;
        }
    }
}
