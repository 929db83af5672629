// Stand-in for the Unity engine: finds a script's message methods (Awake, Update, ...) by name, once per type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Finds a script's message method by name once per type, searching base classes down to
    /// MonoBehaviour and preferring a one-parameter overload, and caches the result, misses
    /// included; Send invokes it, skips an argument of the wrong type and starts a returned
    /// IEnumerator as a coroutine.
    /// </summary>
    internal sealed class MessageTable
    {
        private static readonly Dictionary<Type, MessageTable> tables = new Dictionary<Type, MessageTable>();

        private readonly Type type;
        private readonly Dictionary<string, Entry> methods = new Dictionary<string, Entry>();

        private sealed class Entry
        {
            public MethodInfo method;
            public Type parameterType;
        }

        private MessageTable(Type type)
        {
            this.type = type;
        }

        /// <summary>Calls the named message if the script declares it (any access, base classes included).</summary>
        internal static void Send(MonoBehaviour target, string message, object argument = null)
        {
            Entry entry = For(target.GetType()).Find(message);
            if (entry == null)
            {
                return;
            }
            object[] arguments = null;
            if (entry.parameterType != null)
            {
                if (argument != null && !entry.parameterType.IsInstanceOfType(argument))
                {
                    return;
                }
                arguments = new[] { argument };
            }
            object result = entry.method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, arguments, null);
            if (result is IEnumerator routine && !target.isDestroyed && target.gameObject.activeInHierarchy)
            {
                target.StartCoroutine(routine);
            }
        }

        private static MessageTable For(Type type)
        {
            if (!tables.TryGetValue(type, out MessageTable table))
            {
                table = new MessageTable(type);
                tables[type] = table;
            }
            return table;
        }

        private Entry Find(string message)
        {
            if (methods.TryGetValue(message, out Entry entry))
            {
                return entry;
            }
            MethodInfo found = null;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(flags))
                {
                    if (method.Name != message || method.IsGenericMethodDefinition || method.GetParameters().Length > 1)
                    {
                        continue;
                    }
                    // The overload taking the argument wins over a parameterless one.
                    if (found == null || method.GetParameters().Length > found.GetParameters().Length)
                    {
                        found = method;
                    }
                }
            }
            if (found != null)
            {
                ParameterInfo[] parameters = found.GetParameters();
                entry = new Entry { method = found, parameterType = parameters.Length == 1 ? parameters[0].ParameterType : null };
            }
            methods[message] = entry;
            return entry;
        }
    }
}
