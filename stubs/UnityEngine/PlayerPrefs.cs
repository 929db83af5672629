// Stand-in for the Unity engine: PlayerPrefs kept in "playerprefs.json" under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Integer preferences read lazily from the data folder (again whenever that folder changes or
    /// after Reload) and written on Save, as Unity writes its preferences on Save.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "playerprefs.json";

        private static Dictionary<string, int> values;
        private static string loadedFolder;

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out int value) ? value : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            Dictionary<string, int> current = Values;
            Directory.CreateDirectory(loadedFolder);
            File.WriteAllText(Path.Combine(loadedFolder, FileName), JsonSerializer.Serialize(current));
        }

        /// <summary>Forgets what is in memory; the next access reads the file again (Host.Reset).</summary>
        internal static void Reload()
        {
            values = null;
            loadedFolder = null;
        }

        private static Dictionary<string, int> Values
        {
            get
            {
                string folder = Application.persistentDataPath;
                if (values != null && loadedFolder == folder) return values;
                values = Load(folder);
                loadedFolder = folder;
                return values;
            }
        }

        private static Dictionary<string, int> Load(string folder)
        {
            string path = Path.Combine(folder, FileName);
            if (!File.Exists(path)) return new Dictionary<string, int>();
            try
            {
                return JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(path)) ?? new Dictionary<string, int>();
            }
            catch (Exception exception) when (exception is JsonException || exception is IOException)
            {
                Debug.LogWarning("PlayerPrefs: ignoring unreadable " + path + ": " + exception.Message);
                return new Dictionary<string, int>();
            }
        }
    }
}
