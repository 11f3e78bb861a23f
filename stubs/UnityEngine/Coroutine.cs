// Stand-in for Unity's Coroutine, YieldInstruction and the yield instructions (UnityEngine), with the scheduler that runs them.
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

    /// <summary>
    /// Unity's WaitForSecondsRealtime is a CustomYieldInstruction and so an IEnumerator; this one
    /// is a plain class, and Step matches it before the nested-IEnumerator case.
    /// </summary>
    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        Coroutine waiter;          // the coroutine waiting for this one to finish
        Coroutine parent;          // set when this runs a nested IEnumerator yielded by parent
        int yieldFrame;
        object waitingOn;          // current yield value
        double resumeAt;

        Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            running.Add(c);
            c.Step();
            return c;
        }

        // Runs the routine until its next wait; a nested IEnumerator runs at once as a child coroutine.
        void Step()
        {
            while (!done)
            {
                bool more;
                try { more = routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (!more) { Finish(); return; }
                object y = routine.Current;
                yieldFrame = Engine.frameCount;
                waitingOn = y;
                if (y is WaitForSeconds ws) resumeAt = Time.timeAsDouble + ws.seconds;
                else if (y is WaitForSecondsRealtime wr) resumeAt = Time.unscaledTimeAsDouble + wr.seconds;
                else if (y is IEnumerator nested)
                {
                    var child = new Coroutine(owner, nested) { parent = this };
                    running.Add(child);
                    child.Step();
                    if (child.done) continue;
                    child.waiter = this;
                    waitingOn = child;
                }
                else if (y is Coroutine other)
                {
                    if (other.done) continue;
                    other.waiter = this;
                }
                return;
            }
        }

        void Finish()
        {
            done = true;
            running.Remove(this);
            var w = waiter;
            waiter = null;
            if (w != null && !w.done && w.waitingOn == this) w.Step();
        }

        internal void Stop()
        {
            if (done) return;
            done = true;
            running.Remove(this);
            if (waitingOn is Coroutine child && child.parent == this) child.Stop();
        }

        bool Ready(bool endOfFrame)
        {
            if (waitingOn is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || Engine.frameCount <= yieldFrame) return false;
            switch (waitingOn)
            {
                case null: return true;
                case WaitForSeconds _: return Time.timeAsDouble >= resumeAt - 1e-6;
                case WaitForSecondsRealtime _: return Time.unscaledTimeAsDouble >= resumeAt - 1e-6;
                case Coroutine c: return c.done;
                default: return true;
            }
        }

        internal static void RunPhase(bool endOfFrame)
        {
            foreach (var c in running.ToArray())
            {
                if (c.done || c.owner.destroyed) continue;
                bool ready;
                try { ready = c.Ready(endOfFrame); }
                catch (Exception e) { Debug.LogException(e); c.Stop(); continue; }
                if (ready) c.Step();
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            if (running.Count == 0) return;
            foreach (var c in running.ToArray()) if (ReferenceEquals(c.owner, owner)) c.Stop();
        }

        internal static void Clear() { running.Clear(); }
    }
}
