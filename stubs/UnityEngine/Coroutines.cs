// Stand-in for the Unity engine: coroutines and the yield instructions the game waits on.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>Waits scaled game time (does not run out while timeScale is 0).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Waits unscaled time, so it runs out while the game is paused.</summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }
    }

    /// <summary>
    /// A running routine: a stack of enumerators, since a yielded IEnumerator runs nested and the
    /// outer one goes on when it ends.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        /// <summary>Tolerance for float time sums, so a 1.5 s wait made of 0.1 s frames ends on the 15th.</summary>
        private const double TimeEpsilon = 1e-5;

        internal readonly MonoBehaviour owner;
        internal bool finished;

        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingOn;
        private double waitUntil;
        private int lastStepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            finished = true;
            stack.Clear();
        }

        /// <summary>Resumes the routine (nested ones included) up to its next real wait.</summary>
        internal void Advance()
        {
            lastStepFrame = Time.frameCount;
            while (!finished)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch
                {
                    Stop();
                    throw;
                }
                if (finished)
                {
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        finished = true;
                    }
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = yielded;
                if (yielded is WaitForSeconds scaled)
                {
                    waitUntil = Time.timeAsDouble + scaled.seconds;
                }
                else if (yielded is WaitForSecondsRealtime realtime)
                {
                    waitUntil = Time.unscaledTimeAsDouble + realtime.waitTime;
                }
                return;
            }
        }

        internal bool WaitsOnRoutine => waitingOn is Coroutine;

        /// <summary>Whether the resume pass of this frame should continue the routine.</summary>
        internal bool IsReady()
        {
            if (finished || lastStepFrame == Time.frameCount)
            {
                return false;
            }
            switch (waitingOn)
            {
                case WaitForSeconds _:
                    return Time.timeAsDouble >= waitUntil - TimeEpsilon;
                case WaitForSecondsRealtime _:
                    return Time.unscaledTimeAsDouble >= waitUntil - TimeEpsilon;
                case Coroutine other:
                    return other.finished;
                default:
                    return true;
            }
        }
    }
}
