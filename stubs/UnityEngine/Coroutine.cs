// Stand-in for the Unity engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame
    {
    }

    /// <summary>
    /// Unity waits for an operation to finish; this one is empty, so Ready treats a yielded
    /// AsyncOperation like null and resumes it the next frame.
    /// </summary>
    public class AsyncOperation
    {
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal bool done;
        Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        int frame;
        float until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        // Runs the routine to its next yield; a yielded IEnumerator runs nested in it.
        internal void Step()
        {
            try
            {
                while (stack.Count > 0)
                {
                    IEnumerator top = stack.Peek();
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }

                    wait = top.Current;
                    if (wait is IEnumerator inner)
                    {
                        stack.Push(inner);
                        continue;
                    }

                    // End of frame means this frame's end, unless that has already begun.
                    frame = wait is WaitForEndOfFrame && EngineLoop.inFrame && !EngineLoop.atEnd ? Time.frameCount : Time.frameCount + 1;
                    if (wait is WaitForSeconds w)
                    {
                        until = Time.time + w.seconds;
                    }

                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            done = true;
        }

        internal bool Ready(bool endOfFrame)
        {
            if (Time.frameCount < frame || endOfFrame != (wait is WaitForEndOfFrame))
            {
                return false;
            }

            if (wait is WaitForSeconds)
            {
                return Time.time >= until;
            }

            return !(wait is Coroutine c) || c.done;
        }
    }
}
