// Stand-in for the Unity engine: scenes, whose contents are built by builders the host registers.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly string sceneName;

        internal Scene(string name)
        {
            sceneName = name;
        }

        public string name => sceneName ?? "";
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

        private static string activeScene = "";
        private static string pendingScene;
        private static bool loading;

        public static Scene GetActiveScene() => new Scene(activeScene);

        /// <summary>Inside a frame the load waits for the frame's end; outside it happens at once.</summary>
        public static void LoadScene(string sceneName)
        {
            if (sceneName == null || !builders.ContainsKey(sceneName))
            {
                // An unregistered or null name throws here, unlike Unity, which logs an error and
                // loads nothing.
                throw new ArgumentException("Scene '" + sceneName + "' is not registered (Host.RegisterScene).");
            }
            pendingScene = sceneName;
            if (!Lifecycle.inFrame && !loading)
            {
                RunPendingLoads();
            }
        }

        /// <summary>Ends the live objects, runs the builder with messages held, then sends Awake/OnEnable.</summary>
        internal static void RunPendingLoads()
        {
            while (pendingScene != null && !loading)
            {
                string sceneName = pendingScene;
                pendingScene = null;
                loading = true;
                try
                {
                    Lifecycle.EndScene();
                    activeScene = sceneName;
                    Lifecycle.holdDepth++;
                    try
                    {
                        builders[sceneName]();
                    }
                    finally
                    {
                        Lifecycle.holdDepth--;
                    }
                    Lifecycle.SendHeldMessages();
                }
                finally
                {
                    loading = false;
                }
            }
        }

        internal static void Reset()
        {
            activeScene = "";
            pendingScene = null;
            loading = false;
        }
    }
}
