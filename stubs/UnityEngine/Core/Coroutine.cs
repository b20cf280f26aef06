// Stand-in for UnityEngine.Coroutine and the yield instructions (Unity engine): a coroutine runs to
// its first yield at once, then resumes where the engine loop says its yield is over.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Runs each coroutine as a stack of enumerators. Advance steps the innermost one until it
    /// yields a wait and records that wait. The engine loop then calls Ready in each phase of its
    /// frame to decide when to advance again. A yielded enumerator, including any
    /// CustomYieldInstruction other than WaitForSecondsRealtime, is pushed and driven in place.
    /// </summary>
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, Realtime, Fixed, EndOfFrame, Other }

        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Wait wait;
        internal float until;
        internal Coroutine waitFor;
        internal int advancedFrame = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            Root = routine;
            stack.Push(routine);
            EngineLoop.coroutines.Add(this);
        }

        internal IEnumerator Root { get; }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
        }

        internal bool Ready(Wait phase)
        {
            if (done)
                return false;
            switch (wait)
            {
                case Wait.Frame: return phase == Wait.Frame && advancedFrame != Time.frameCount;
                case Wait.Seconds: return phase == Wait.Frame && Time.time >= until;
                case Wait.Realtime: return phase == Wait.Frame && Time.realtimeSinceStartup >= until;
                case Wait.Other: return phase == Wait.Frame && waitFor.done;
                default: return phase == wait;
            }
        }

        internal void Advance()
        {
            advancedFrame = Time.frameCount;
            while (!done)
            {
                if (!owner || !owner.gameObject.activeInHierarchy)
                {
                    Stop();
                    return;
                }

                var top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }

                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                        Stop();
                    continue;
                }

                switch (top.Current)
                {
                    case WaitForSeconds w:
                        wait = Wait.Seconds;
                        until = Time.time + w.seconds;
                        return;
                    case WaitForSecondsRealtime w:
                        wait = Wait.Realtime;
                        until = Time.realtimeSinceStartup + w.waitTime;
                        return;
                    case WaitForFixedUpdate _:
                        wait = Wait.Fixed;
                        return;
                    case WaitForEndOfFrame _:
                        wait = Wait.EndOfFrame;
                        return;
                    case Coroutine c:
                        wait = Wait.Other;
                        waitFor = c;
                        return;
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    default:
                        wait = Wait.Frame;
                        return;
                }
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        float until = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0f)
                    until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until)
                    return true;
                until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => predicate();
    }
}
