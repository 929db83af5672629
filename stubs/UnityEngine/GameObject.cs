// Stand-in for the Unity engine: GameObject, the holder of components in a scene or a prefab asset.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        /// <summary>Components in the order they were added; the Transform is always first.</summary>
        internal readonly List<Component> components = new List<Component>();

        /// <summary>A prefab asset (Host.CreatePrefab): no messages, not found, survives scene loads.</summary>
        internal bool isAsset;

        /// <summary>Being destroyed: no more Awake/OnEnable for it.</summary>
        internal bool isDying;

        private bool activeSelfFlag = true;

        /// <summary>
        /// A plain field that keeps any int, while Unity's layer property accepts only layers 0 to
        /// 31.
        /// </summary>
        public int layer;

        public GameObject(string name) : this(name, false, null)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false, components)
        {
        }

        internal GameObject(string name, bool asset, Type[] componentTypes, Type transformType = null)
        {
            this.name = name;
            isAsset = asset;
            if (transformType == null)
            {
                transformType = typeof(Transform);
                if (componentTypes != null && Array.Exists(componentTypes, t => typeof(RectTransform).IsAssignableFrom(t)))
                {
                    transformType = typeof(RectTransform);
                }
            }
            Lifecycle.gameObjects.Add(this);
            AttachComponent((Component)Activator.CreateInstance(transformType, true));
            if (componentTypes == null)
            {
                return;
            }
            foreach (Type type in componentTypes)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy
        {
            get
            {
                if (!activeSelfFlag)
                {
                    return false;
                }
                Transform parent = transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeSelfFlag = value;
            if (wasActive != activeInHierarchy)
            {
                Lifecycle.RefreshTree(this);
            }
        }

        /// <summary>Used by cloning, which must not send messages before the whole copy exists.</summary>
        internal void SetActiveSilently(bool value) => activeSelfFlag = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                throw new ArgumentException("AddComponent: '" + componentType + "' is not a concrete component type.");
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return componentType.IsInstanceOfType(transform) ? transform : ReplaceTransform(componentType);
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                return null;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                AddIfMissing(require.m_Type0);
                AddIfMissing(require.m_Type1);
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(component);
            Lifecycle.RefreshComponent(component);
            return component;
        }

        private void AddIfMissing(Type type)
        {
            if (type != null && !type.IsAbstract && GetComponent(type) == null)
            {
                AddComponent(type);
            }
        }

        internal void AttachComponent(Component component)
        {
            component.owner = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Lifecycle.behaviours.Add(behaviour);
            }
        }

        /// <summary>Swaps the Transform for a subclass (RectTransform), keeping its place in the hierarchy.</summary>
        private Transform ReplaceTransform(Type transformType)
        {
            Transform old = transform;
            var replacement = (Transform)Activator.CreateInstance(transformType, true);
            replacement.owner = this;
            replacement.TakeOver(old);
            old.isDestroyed = true;
            components[0] = replacement;
            return replacement;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component) && !component.isDestroyed)
                {
                    return component;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            foreach (Component component in components)
            {
                if (component is T match && !component.isDestroyed)
                {
                    result.Add(match);
                }
            }
            return result.ToArray();
        }

        /// <summary>Self first, then children depth first; inactive objects only if asked for.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return default;
            }
            T own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            Transform t = transform;
            for (int i = 0; i < t.childCount; i++)
            {
                T found = t.GetChild(i).gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                GameObject go = t.gameObject;
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                T found = go.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        /// <summary>Physics calls this to deliver collision and trigger messages to every script on the object.</summary>
        internal void SendContactMessage(string message, object argument)
        {
            if (isDestroyed || isAsset)
            {
                return;
            }
            foreach (Component component in components.ToArray())
            {
                if (component is MonoBehaviour behaviour && !behaviour.isDestroyed)
                {
                    MessageTable.Send(behaviour, message, argument);
                }
            }
        }
    }
}
