// Stand-in for the Unity engine: the object registry and the order of messages (Awake, OnEnable, Start, Update, OnDestroy...).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Drives the message order of the scripts it registers: RefreshComponent sends Awake, OnEnable
    /// and OnDisable as an object's active state and enabled flag change (held back while holdDepth
    /// is above zero, then sent by SendHeldMessages), RunStarts and RunMessage walk the scripts in
    /// creation order, ResumeCoroutines repeats passes so a routine waiting on one that just ended
    /// goes on, and ProcessDestroys and EndScene end objects with OnDisable then OnDestroy before
    /// marking them destroyed.
    /// </summary>
    internal static class Lifecycle
    {
        private const double TimeEpsilon = 1e-5;

        /// <summary>Every GameObject not yet destroyed (assets included), in creation order.</summary>
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();

        /// <summary>Every script not yet destroyed, in creation order: the order of Start and Update.</summary>
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();

        private struct PendingDestroy
        {
            public Object target;
            public double due;
        }

        private static readonly List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();

        /// <summary>Above zero while a scene builder runs: Awake/OnEnable wait until it returns.</summary>
        internal static int holdDepth;

        /// <summary>True inside Host.Step; a scene load asked for then waits for the end of the frame.</summary>
        internal static bool inFrame;

        internal static void ScheduleDestroy(Object target, float delay)
        {
            pendingDestroys.Add(new PendingDestroy { target = target, due = Time.timeAsDouble + delay });
        }

        /// <summary>Brings one script's Awake/OnEnable/OnDisable state in line with its object and its enabled flag.</summary>
        internal static void RefreshComponent(Component component)
        {
            if (!(component is MonoBehaviour behaviour) || behaviour.isDestroyed || holdDepth > 0)
            {
                return;
            }
            GameObject go = behaviour.owner;
            if (go.isAsset)
            {
                return;
            }
            bool active = !go.isDying && go.activeInHierarchy;
            if (active && !behaviour.awakeCalled)
            {
                behaviour.awakeCalled = true;
                MessageTable.Send(behaviour, "Awake");
                if (behaviour.isDestroyed)
                {
                    return;
                }
                active = !go.isDying && go.activeInHierarchy;
            }
            bool shouldBeEnabled = active && behaviour.enabled;
            if (shouldBeEnabled && !behaviour.enabledState)
            {
                behaviour.enabledState = true;
                MessageTable.Send(behaviour, "OnEnable");
            }
            else if (!shouldBeEnabled && behaviour.enabledState)
            {
                behaviour.enabledState = false;
                MessageTable.Send(behaviour, "OnDisable");
            }
            if (!active)
            {
                behaviour.StopAllCoroutines();
            }
        }

        internal static void RefreshObject(GameObject go)
        {
            foreach (Component component in go.components.ToArray())
            {
                RefreshComponent(component);
            }
        }

        /// <summary>After an object's activeInHierarchy changed: its scripts and its children's, parents first.</summary>
        internal static void RefreshTree(GameObject root)
        {
            if (holdDepth > 0)
            {
                return;
            }
            foreach (GameObject go in CollectTree(root))
            {
                RefreshObject(go);
            }
        }

        /// <summary>Once a scene builder has returned: Awake and OnEnable in creation order.</summary>
        internal static void SendHeldMessages()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.isDestroyed)
                {
                    RefreshObject(go);
                }
            }
        }

        private static List<GameObject> CollectTree(GameObject root)
        {
            var result = new List<GameObject>();
            var stack = new Stack<Transform>();
            stack.Push(root.transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                result.Add(t.gameObject);
                for (int i = t.childCount - 1; i >= 0; i--)
                {
                    stack.Push(t.GetChild(i));
                }
            }
            return result;
        }

        internal static void RunStarts()
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (!behaviour.startCalled && behaviour.enabledState && !behaviour.isDestroyed)
                {
                    behaviour.startCalled = true;
                    MessageTable.Send(behaviour, "Start");
                }
            }
        }

        /// <summary>FixedUpdate, Update or LateUpdate on every started, active and enabled script.</summary>
        internal static void RunMessage(string message)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.startCalled && behaviour.enabledState && !behaviour.isDestroyed)
                {
                    MessageTable.Send(behaviour, message);
                }
            }
        }

        /// <summary>
        /// Resumes every routine whose wait is over; one waiting on another routine that ended in
        /// this pass goes on in the same frame.
        /// </summary>
        internal static void ResumeCoroutines()
        {
            bool onlyWaitersOnRoutines = false;
            bool advanced = true;
            while (advanced)
            {
                advanced = false;
                foreach (Coroutine coroutine in coroutines.ToArray())
                {
                    if ((onlyWaitersOnRoutines && !coroutine.WaitsOnRoutine) || !coroutine.IsReady())
                    {
                        continue;
                    }
                    MonoBehaviour owner = coroutine.owner;
                    if (owner.isDestroyed || !owner.gameObject.activeInHierarchy)
                    {
                        coroutine.Stop();
                        continue;
                    }
                    coroutine.Advance();
                    advanced = true;
                }
                onlyWaitersOnRoutines = true;
            }
            coroutines.RemoveAll(c => c.finished);
        }

        /// <summary>Destroys whose time has come, including ones asked for by OnDestroy meanwhile.</summary>
        internal static void ProcessDestroys()
        {
            for (int i = 0; i < pendingDestroys.Count; i++)
            {
                if (pendingDestroys[i].due > Time.timeAsDouble + TimeEpsilon)
                {
                    continue;
                }
                Object target = pendingDestroys[i].target;
                pendingDestroys.RemoveAt(i);
                i--;
                DestroyNow(target);
            }
            Compact();
        }

        internal static void DestroyNow(Object target)
        {
            if (target.isDestroyed)
            {
                return;
            }
            switch (target)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject instead.");
                    break;
                case Component component:
                    DestroyComponent(component);
                    break;
                default:
                    target.isDestroyed = true;
                    break;
            }
        }

        /// <summary>OnDisable for the whole tree, then OnDestroy for scripts whose Awake ran, then gone.</summary>
        private static void DestroyGameObject(GameObject root)
        {
            List<GameObject> tree = CollectTree(root);
            foreach (GameObject go in tree)
            {
                go.isDying = true;
            }
            foreach (GameObject go in tree)
            {
                foreach (Component component in go.components.ToArray())
                {
                    if (component is MonoBehaviour behaviour)
                    {
                        Disable(behaviour);
                    }
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component component in go.components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && behaviour.awakeCalled && !behaviour.isDestroyed)
                    {
                        MessageTable.Send(behaviour, "OnDestroy");
                    }
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component component in go.components)
                {
                    component.isDestroyed = true;
                    (component as MonoBehaviour)?.StopAllCoroutines();
                }
                go.isDestroyed = true;
            }
            root.transform.AttachTo(null);
        }

        private static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                Disable(behaviour);
                if (behaviour.awakeCalled)
                {
                    MessageTable.Send(behaviour, "OnDestroy");
                }
            }
            component.isDestroyed = true;
            component.owner.components.Remove(component);
        }

        private static void Disable(MonoBehaviour behaviour)
        {
            if (behaviour.enabledState)
            {
                behaviour.enabledState = false;
                MessageTable.Send(behaviour, "OnDisable");
            }
            behaviour.StopAllCoroutines();
        }

        /// <summary>Scene load: every live non-asset object ends, with OnDisable and OnDestroy.</summary>
        internal static void EndScene()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (go.isDestroyed || go.isAsset)
                {
                    continue;
                }
                Transform top = go.transform;
                while (top.parent != null && !top.parent.gameObject.isAsset)
                {
                    top = top.parent;
                }
                DestroyGameObject(top.gameObject);
            }
            pendingDestroys.RemoveAll(p => p.target.isDestroyed);
            Compact();
        }

        /// <summary>Host.Reset, after EndScene: what is left ends without messages, assets and scriptable objects too.</summary>
        internal static void EndEverything()
        {
            foreach (GameObject go in gameObjects)
            {
                foreach (Component component in go.components)
                {
                    component.isDestroyed = true;
                }
                go.isDestroyed = true;
            }
            foreach (ScriptableObject asset in scriptableObjects)
            {
                asset.isDestroyed = true;
            }
            foreach (Coroutine coroutine in coroutines)
            {
                coroutine.Stop();
            }
            gameObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            scriptableObjects.Clear();
            pendingDestroys.Clear();
            holdDepth = 0;
            inFrame = false;
        }

        private static void Compact()
        {
            gameObjects.RemoveAll(go => go.isDestroyed);
            behaviours.RemoveAll(b => b.isDestroyed);
        }
    }
}
