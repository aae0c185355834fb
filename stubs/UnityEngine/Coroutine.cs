// Stand-in for Unity's coroutines: a started routine runs to its first yield at once, then once a frame;
// it waits on null (next frame), WaitForSeconds (game time), another Coroutine, a nested IEnumerator or
// an AsyncOperation. It ends with its owner's object deactivated or destroyed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction {}

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        internal Action onRun;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly string methodName;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal IEnumerator Root { get; private set; }
        internal bool done;
        object waitingOn;
        float resumeAt;

        Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.methodName = methodName;
            Root = routine;
            stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine(owner, routine, methodName);
            EngineHost.Coroutines.Add(c);
            c.Step();
            return c;
        }

        internal void Stop() { done = true; }

        internal bool Ready()
        {
            if (done) return false;
            if (!owner || !owner.gameObject.activeInHierarchy) { done = true; return false; }
            switch (waitingOn)
            {
                case WaitForSeconds _: return Time.time >= resumeAt;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                // Any other yielded value resumes at the next frame's coroutine pass, whereas
                // Unity resumes some instructions, such as WaitForEndOfFrame, later in the same
                // frame.
                default: return true;
            }
        }

        // A routine waiting on this one goes on in the same frame, as soon as this one ends.
        void ResumeWaiters()
        {
            foreach (Coroutine c in EngineHost.Coroutines.ToArray())
            {
                if (c.waitingOn == this && c.Ready()) c.Step();
            }
        }

        internal void Step()
        {
            waitingOn = null;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    done = true;
                    Debug.LogException(e);
                    return;
                }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { done = true; ResumeWaiters(); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = y;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }
}
