// Stand-in for the Unity engine: what Object.Instantiate does (copy a hierarchy, remap references into it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copies a GameObject tree or a plain asset for Object.Instantiate: CloneTree first builds
    /// every GameObject and component and records source-to-copy pairs in a reference map, then
    /// each component's serialized fields are copied, with engine-object references found in the
    /// map redirected into the copy, before the root is named, placed and given its Awake and
    /// OnEnable through Lifecycle.RefreshTree.
    /// </summary>
    internal static class ObjectCloner
    {
        /// <summary>Unity stops serializing nested plain classes at this depth.</summary>
        private const int MaxDepth = 10;

        private static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, bool> plainValueTypes = new Dictionary<Type, bool>();

        internal static Object Instantiate(Object original, Transform parent, bool placeInWorld, Vector3 position, Quaternion rotation)
        {
            if ((object)original == null || original.isDestroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                return CloneAsset(original, map);
            }
            GameObject sourceRoot = original is GameObject go ? go : ((Component)original).gameObject;
            GameObject root = CloneTree(sourceRoot, map);
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component source)
                {
                    CopySerializedFields(source, pair.Value, map, 0);
                }
            }
            root.name = sourceRoot.name + "(Clone)";
            Transform rootTransform = root.transform;
            if (parent != null)
            {
                rootTransform.AttachTo(parent);
            }
            if (placeInWorld)
            {
                rootTransform.rotation = rotation;
                rootTransform.position = position;
            }
            else if (parent == null)
            {
                rootTransform.rotation = sourceRoot.transform.rotation;
                rootTransform.position = sourceRoot.transform.position;
            }
            Lifecycle.RefreshTree(root);
            return (Object)map[original];
        }

        /// <summary>A ScriptableObject (or other plain asset) copy: its serialized fields, no messages.</summary>
        private static Object CloneAsset(Object original, Dictionary<object, object> map)
        {
            var clone = (Object)Activator.CreateInstance(original.GetType(), true);
            map[original] = clone;
            CopySerializedFields(original, clone, map, 0);
            clone.name = original.name + "(Clone)";
            return clone;
        }

        /// <summary>New GameObjects and fresh components for the whole tree, before any field is copied.</summary>
        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, false, null, source.transform.GetType());
            clone.layer = source.layer;
            clone.SetActiveSilently(source.activeSelf);
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (Component component in source.components)
            {
                if (component is Transform || component.isDestroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.AttachComponent(copy);
                map[component] = copy;
            }
            Transform sourceTransform = source.transform;
            for (int i = 0; i < sourceTransform.childCount; i++)
            {
                GameObject child = CloneTree(sourceTransform.GetChild(i).gameObject, map);
                child.transform.AttachTo(clone.transform);
            }
            return clone;
        }

        private static void CopySerializedFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo field in SerializedFields(source.GetType()))
            {
                field.SetValue(target, CopyValue(field.GetValue(source), map, depth));
            }
        }

        /// <summary>Engine objects are remapped into the copy; plain serializable data is copied deep.</summary>
        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object engineObject)
            {
                return map.TryGetValue(engineObject, out object mapped) ? mapped : value;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal)
            {
                return value;
            }
            if (depth >= MaxDepth)
            {
                return value;
            }
            if (value is Array array)
            {
                // A multidimensional array is copied here with a shallow Clone, while Unity does
                // not serialize multidimensional arrays and leaves that field of the clone as its
                // own initializer set it.
                if (array.Rank != 1 || IsPlainValue(type.GetElementType()))
                {
                    return array.Clone();
                }
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyValue(item, map, depth + 1));
                }
                return copy;
            }
            if (type.IsValueType)
            {
                if (IsPlainValue(type))
                {
                    return value;
                }
                // value is already a boxed copy of the field's struct.
                CopySerializedFields(value, value, map, depth + 1);
                return value;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type))
            {
                object copy = NewInstance(type);
                CopySerializedFields(value, copy, map, depth + 1);
                return copy;
            }
            // A field of a class type without [Serializable] ends up holding the very same
            // instance the original holds, whereas Unity does not serialize such a field, so there
            // the clone keeps the value its own initializer gave.
            return value;
        }

        private static object NewInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        /// <summary>Primitives, enums and structs made only of them (Vector3, Color...): copying the bits is enough.</summary>
        private static bool IsPlainValue(Type type)
        {
            if (type.IsPrimitive || type.IsEnum)
            {
                return true;
            }
            if (!type.IsValueType)
            {
                return false;
            }
            if (plainValueTypes.TryGetValue(type, out bool plain))
            {
                return plain;
            }
            plainValueTypes[type] = true; // guards against self-reference while computing
            plain = true;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!IsPlainValue(field.FieldType))
                {
                    plain = false;
                    break;
                }
            }
            plainValueTypes[type] = plain;
            return plain;
        }

        /// <summary>
        /// Fields Unity serializes: public or [SerializeField], not static, readonly, [NonSerialized] or delegates;
        /// declared anywhere up the base classes.
        /// </summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (serializedFields.TryGetValue(type, out FieldInfo[] fields))
            {
                return fields;
            }
            var list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    if (IsSerialized(field))
                    {
                        list.Add(field);
                    }
                }
            }
            fields = list.ToArray();
            serializedFields[type] = fields;
            return fields;
        }

        internal static bool IsSerialized(FieldInfo field) =>
            !field.IsStatic && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false) &&
            !typeof(Delegate).IsAssignableFrom(field.FieldType) &&
            (field.IsPublic || field.IsDefined(typeof(SerializeField), false));
    }
}
