// Stands in for UnityEngine.Coroutine and the yield instructions (YieldInstruction, WaitForSeconds,
// WaitUntil, WaitForEndOfFrame, AsyncOperation): a coroutine runs to its first yield at once, then the
// player loop resumes it each frame once what it waits for is met. Nested IEnumerators run inside it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitUntil : IEnumerator
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public object Current => null;
        public bool MoveNext() => !predicate();
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool isDone;
        internal void Complete() => isDone = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        Func<bool> waiting;
        internal bool endOfFrame, done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
            PlayerLoop.coroutines.Add(this);
        }

        internal MonoBehaviour Owner => owner;
        internal bool Ready => waiting == null || !waiting();

        internal void Stop() { done = true; PlayerLoop.coroutines.Remove(this); }

        /// <summary>Runs the routine until it yields something to wait for, or ends.</summary>
        internal void Step()
        {
            waiting = null; endOfFrame = false;
            while (!done && stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (!more) { stack.Pop(); continue; }
                switch (top.Current)
                {
                    case null: waiting = NextFrame(); return;
                    case IEnumerator nested: stack.Push(nested); continue;
                    case WaitForSeconds w: var until = Time.time + w.seconds; waiting = () => Time.time < until; return;
                    case WaitForEndOfFrame _: endOfFrame = true; return;
                    case Coroutine other: waiting = () => !other.done; return;
                    case AsyncOperation op: waiting = () => !op.isDone; return;
                    // A yielded IEnumerable other than a string runs here as a nested routine,
                    // whereas Unity only waits one frame for it.
                    case IEnumerable sequence when !(sequence is string): stack.Push(sequence.GetEnumerator()); continue;
                    default: waiting = NextFrame(); return;
                }
            }
            if (stack.Count == 0) Stop();
        }

        static Func<bool> NextFrame()
        {
            int frame = Time.frameCount;
            return () => Time.frameCount == frame;
        }
    }
}

namespace UnityEngine
{
    /// <summary>Runs a coroutine that no behaviour owns (the engine's own waits).</summary>
    static class Coroutines
    {
        internal static Coroutine Run(IEnumerator routine)
        {
            var c = new Coroutine(null, routine);
            c.Step();
            return c;
        }
    }
}
