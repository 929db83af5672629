// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Base of the engine objects: the equality operators treat a destroyed object as null, Destroy
    /// only queues the object with Lifecycle for the end of the frame, and the Find methods scan
    /// Lifecycle's live, active, non-asset GameObjects and their components.
    /// </summary>
    public class Object
    {
        private string objectName = "";

        /// <summary>Set when the object has really been destroyed (end of frame, scene load, Reset).</summary>
        internal bool isDestroyed;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => objectName;

        internal virtual void SetName(string value) => objectName = value ?? "";

        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Destroyed objects compare equal to null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null;
            bool bNull = (object)b == null;
            if (aNull && bNull)
            {
                return true;
            }
            if (aNull)
            {
                return b.isDestroyed;
            }
            if (bNull)
            {
                return a.isDestroyed;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return isDestroyed;
            }
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>Deferred: the object goes at the end of the frame in which <paramref name="t"/> seconds have passed.</summary>
        public static void Destroy(Object obj, float t)
        {
            if ((object)obj == null || obj.isDestroyed)
            {
                return;
            }
            Lifecycle.ScheduleDestroy(obj, Math.Max(0f, t));
        }

        public static T Instantiate<T>(T original) where T : Object =>
            (T)ObjectCloner.Instantiate(original, null, false, default, default);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)ObjectCloner.Instantiate(original, parent, false, default, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)ObjectCloner.Instantiate(original, null, true, position, rotation);

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] found = FindObjectsOfType<T>();
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>Live, non-asset objects on active GameObjects, in creation order.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (GameObject go in Lifecycle.gameObjects)
            {
                if (go.isDestroyed || go.isAsset || !go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T self)
                {
                    result.Add(self);
                }
                foreach (Component component in go.components)
                {
                    if (component is T match)
                    {
                        result.Add(match);
                    }
                }
            }
            return result.ToArray();
        }
    }
}
