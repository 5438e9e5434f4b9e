// Stand-in for Unity's engine API: coroutines and the things they wait on (YieldInstruction, WaitForSeconds, AsyncOperation, Coroutine).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // A scene load: progress climbs to 0.9 and stays there until allowSceneActivation; the scene then loads on a frame.
    public class AsyncOperation : YieldInstruction
    {
        internal string scene;
        internal AsyncOperation(string scene) { this.scene = scene; }
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal bool done;
        Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waiting;
        float wakeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready()
        {
            if (waiting is WaitForSeconds) return Time.time >= wakeTime;
            if (waiting is AsyncOperation) return ((AsyncOperation)waiting).isDone;
            if (waiting is WWW) return ((WWW)waiting).isDone;
            if (waiting is Coroutine) return ((Coroutine)waiting).done;
            return true;
        }

        // Runs until the next yield; a yielded IEnumerator runs nested, its first step at once.
        internal void Step()
        {
            waiting = null;
            while (stack.Count > 0 && !done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator) { stack.Push((IEnumerator)y); continue; }
                waiting = y;
                if (y is WaitForSeconds) wakeTime = Time.time + ((WaitForSeconds)y).seconds;
                return;
            }
            done = true;
        }
    }
}
