// Stand-in for the Unity engine: the host API that examples and tests use to drive frames and build scenes.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        private const double FixedStepEpsilon = 1e-6;

        private static string persistentDataPath;

        /// <summary>Read by Application.persistentDataPath; the folder exists, as Unity's always does.</summary>
        internal static string PersistentDataPath
        {
            get
            {
                // Unity picks this folder from the company and product name, while here it comes
                // from GAME_DATA_PATH or the temp folder.
                if (persistentDataPath == null)
                {
                    string fromEnvironment = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                    persistentDataPath = string.IsNullOrEmpty(fromEnvironment)
                        ? Path.Combine(Path.GetTempPath(), "ghost-game-data")
                        : fromEnvironment;
                }
                Directory.CreateDirectory(persistentDataPath);
                return persistentDataPath;
            }
        }

        public static void SetPersistentDataPath(string path)
        {
            persistentDataPath = path;
            PlayerPrefs.Reload();
        }

        public static void RegisterScene(string name, Action build)
        {
            SceneManager.builders[name] = build ?? throw new ArgumentNullException(nameof(build));
        }

        /// <summary>
        /// One frame: Start, fixed steps (FixedUpdate + physics), Start again, Update, coroutines,
        /// LateUpdate, due Destroys, a pending scene load, then input's end of frame.
        /// </summary>
        public static void Step(float deltaTime)
        {
            if (Lifecycle.inFrame)
            {
                throw new InvalidOperationException("Host.Step cannot run inside a frame.");
            }
            Lifecycle.inFrame = true;
            try
            {
                Time.BeginFrame(deltaTime);
                Lifecycle.RunStarts();
                RunFixedSteps();
                Lifecycle.RunStarts();
                Lifecycle.RunMessage("Update");
                Lifecycle.ResumeCoroutines();
                Lifecycle.RunMessage("LateUpdate");
                Lifecycle.ProcessDestroys();
                SceneManager.RunPendingLoads();
            }
            finally
            {
                Lifecycle.inFrame = false;
                Time.inFixedStep = false;
            }
            Input.EndFrame();
        }

        private static void RunFixedSteps()
        {
            float step = Time.fixedDeltaTime;
            if (Time.timeScale <= 0f || step <= 0f)
            {
                return;
            }
            Time.fixedAccumulator += Time.deltaTime;
            while (Time.fixedAccumulator >= step - FixedStepEpsilon)
            {
                Time.fixedAccumulator -= step;
                Time.inFixedStep = true;
                Lifecycle.RunMessage("FixedUpdate");
                Physics2D.Simulate(step);
                Time.inFixedStep = false;
            }
        }

        /// <summary>
        /// Ends the live objects as a scene load does (OnDisable, OnDestroy), so the game's static
        /// lists let go of them, then drops assets and resets time, input, physics and the event system.
        /// </summary>
        public static void Reset()
        {
            Lifecycle.EndScene();
            Lifecycle.EndEverything();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            Physics2D.Reset();
            EventSystem.current = null;
            PlayerPrefs.Reload();
        }

        /// <summary>A GameObject that is a prefab asset: no messages, invisible to Find, kept by scene loads.</summary>
        public static GameObject CreatePrefab(string name, params Type[] components) =>
            new GameObject(name, true, components);

        /// <summary>Sets a serialized field (public or [SerializeField]); for a struct, returns the modified copy.</summary>
        public static T Set<T>(T target, string fieldName, object value)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }
            FieldInfo field = FindField(target.GetType(), fieldName);
            if (field == null || field.IsStatic || !ObjectCloner.IsSerialized(field))
            {
                throw new ArgumentException("'" + fieldName + "' is no serialized field of " + target.GetType().Name + ".");
            }
            object boxed = target;
            field.SetValue(boxed, ConvertTo(value, field.FieldType, fieldName));
            return (T)boxed;
        }

        /// <summary>Reads any instance field, whatever its access (for tests).</summary>
        public static T Get<T>(object target, string fieldName)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }
            FieldInfo field = FindField(target.GetType(), fieldName);
            if (field == null || field.IsStatic)
            {
                throw new ArgumentException("'" + fieldName + "' is no field of " + target.GetType().Name + ".");
            }
            return (T)ConvertTo(field.GetValue(target), typeof(T), fieldName);
        }

        private static FieldInfo FindField(Type type, string fieldName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(fieldName, flags);
                if (field != null)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>Arrays and lists element by element, enums from numbers or names, widening numbers.</summary>
        private static object ConvertTo(object value, Type type, string fieldName)
        {
            if (value == null)
            {
                if (type.IsValueType)
                {
                    throw new ArgumentException("Field '" + fieldName + "' of type " + type.Name + " cannot be null.");
                }
                return null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsArray && value is IEnumerable items && !(value is string))
            {
                Type elementType = type.GetElementType();
                var list = new ArrayList();
                foreach (object item in items)
                {
                    list.Add(ConvertTo(item, elementType, fieldName));
                }
                Array array = Array.CreateInstance(elementType, list.Count);
                list.CopyTo(array);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>) &&
                value is IEnumerable listItems && !(value is string))
            {
                Type elementType = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in listItems)
                {
                    list.Add(ConvertTo(item, elementType, fieldName));
                }
                return list;
            }
            if (type.IsEnum)
            {
                return value is string text ? Enum.Parse(type, text) : Enum.ToObject(type, value);
            }
            if (IsNumber(type) && IsNumber(value.GetType()) && !(IsFloating(value.GetType()) && !IsFloating(type)))
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            throw new ArgumentException("Field '" + fieldName + "' of type " + type.Name + " cannot take a " + value.GetType().Name + ".");
        }

        private static bool IsNumber(Type type) =>
            type.IsPrimitive && type != typeof(bool) && type != typeof(char) && type != typeof(IntPtr) && type != typeof(UIntPtr);

        private static bool IsFloating(Type type) => type == typeof(float) || type == typeof(double);
    }
}
