// Stand-in for the Unity engine: Application and Debug (log to standard error).
using System;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath => Host.PersistentDataPath;
        /// <summary>
        /// Always true in this stub; in Unity it is false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Write("Warning: ", message, null);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message, context);
        public static void LogError(object message) => Write("Error: ", message, null);

        private static void Write(string prefix, object message, Object context)
        {
            string text = message == null ? "Null" : message.ToString();
            string where = context != null ? " (" + context.name + ")" : string.Empty;
            Console.Error.WriteLine(prefix + text + where);
        }
    }
}
