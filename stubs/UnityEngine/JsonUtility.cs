// Stand-in for the Unity engine: JsonUtility (Unity's field rules, System.Text.Json does the work).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    /// <summary>
    /// Serializes what Unity would: public and [SerializeField] instance fields (base class first),
    /// never properties; [NonSerialized], readonly, delegate, dictionary and UnityEngine.Object fields
    /// are left out (the game only serializes plain data). Vector2 comes out as {"x":..,"y":..}.
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions compact = CreateOptions(false);
        private static readonly JsonSerializerOptions pretty = CreateOptions(true);

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            return JsonSerializer.Deserialize(json, type, compact);
        }

        private static JsonSerializerOptions CreateOptions(bool indented)
        {
            DefaultJsonTypeInfoResolver resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(UseSerializedFieldsOnly);
            return new JsonSerializerOptions
            {
                IncludeFields = true,
                WriteIndented = indented,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
                TypeInfoResolver = resolver,
            };
        }

        private static void UseSerializedFieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            foreach (FieldInfo field in SerializedFields(info.Type))
            {
                JsonPropertyInfo property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                FieldInfo captured = field;
                property.Get = captured.GetValue;
                property.Set = captured.SetValue;
                info.Properties.Add(property);
            }

            // Unity builds objects without calling a public constructor; allow non-public ones.
            if (info.CreateObject == null && !info.Type.IsValueType && !info.Type.IsAbstract &&
                info.Type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                Type type = info.Type;
                info.CreateObject = () => Activator.CreateInstance(type, true);
            }
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ValueType); t = t.BaseType)
            {
                chain.Insert(0, t);
            }

            foreach (Type t in chain)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsInitOnly) continue;
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!IsSerializableFieldType(field.FieldType)) continue;
                    yield return field;
                }
            }
        }

        /// <summary>
        /// There is no [Serializable] check on field types here, while Unity leaves out fields
        /// whose own class or struct type lacks [Serializable].
        /// </summary>
        private static bool IsSerializableFieldType(Type fieldType)
        {
            if (typeof(Delegate).IsAssignableFrom(fieldType)) return false;
            if (typeof(IDictionary).IsAssignableFrom(fieldType)) return false;
            Type element = fieldType.IsArray ? fieldType.GetElementType() : fieldType;
            if (element.IsGenericType && element.GetGenericTypeDefinition() == typeof(List<>)) element = element.GetGenericArguments()[0];
            return !typeof(Object).IsAssignableFrom(element);
        }
    }
}
