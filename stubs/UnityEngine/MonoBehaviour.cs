// Stand-in for the Unity engine: MonoBehaviour, the base of the game's scripts (messages, coroutines).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awakeCalled;
        internal bool startCalled;

        /// <summary>True between OnEnable and OnDisable.</summary>
        internal bool enabledState;

        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Runs the routine at once to its first yield; the rest runs after Update each frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: the routine is null.");
                return null;
            }
            if (isDestroyed || owner == null || owner.isAsset || !owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            coroutines.RemoveAll(c => c.finished);
            var coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            Lifecycle.coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                routine.Stop();
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in coroutines)
            {
                coroutine.Stop();
            }
            coroutines.Clear();
        }
    }
}
