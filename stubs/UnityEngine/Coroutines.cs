// Stand-in for Unity's coroutines and yield instructions: only what the game's scripts use.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    // A running coroutine: a stack of nested IEnumerators and what the top one waits for.
    public sealed class Coroutine
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        float wakeTime = float.MinValue, wakeRealtime = float.MinValue;
        Func<bool> until;
        Coroutine waitFor;
        int ranFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        // Once a frame, after Update.
        internal void Tick()
        {
            if (done || ranFrame == Time.frameCount || Time.time < wakeTime || Time.unscaledTime < wakeRealtime) return;
            if (waitFor != null && !waitFor.done) return;
            if (until != null && !Safe(until)) return;
            Run();
        }

        bool Safe(Func<bool> f)
        {
            try { return f(); }
            catch (Exception e) { Debug.LogException(e); Stop(); return false; }
        }

        internal void Run()
        {
            ranFrame = Time.frameCount;
            wakeTime = wakeRealtime = float.MinValue;
            until = null;
            waitFor = null;
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) Stop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested: stack.Push(nested); continue;
                    case Coroutine c when c.done: continue;
                    case Coroutine c: waitFor = c; return;
                    case WaitForSeconds w: wakeTime = Time.time + w.seconds; return;
                    case WaitForSecondsRealtime w: wakeRealtime = Time.unscaledTime + w.seconds; return;
                    case WaitUntil w: until = w.predicate; return;
                    // A null or any other value not matched above resumes on the next frame's
                    // Tick. Unity gives its other yield instructions, such as WaitForEndOfFrame
                    // and WaitForFixedUpdate, their own timing.
                    default: return;
                }
            }
        }

        void Stop()
        {
            done = true;
            owner.routines.Remove(this);
        }
    }
}
