/*
 * Keeps the highest-scoring ghost recordings in a JSON file under the persistent data path.
 * LoadForSession reads the file into an in-memory list, capped at MaxArchivedGhosts, and
 * GetArchivedRecordings triggers that load on first use. TryAdd instead rereads the file, adds the
 * new entry, sorts by score, trims and writes it back. It leaves the session list untouched, so a
 * new entry appears only after the next LoadForSession. Configure should run before either call,
 * because names are resolved through the catalog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class GhostArchive
{
    private const string FileName = "ghost_archive.json";
    private const int MaxArchivedGhosts = GhostArchiveSettings.MaxArchivedGhosts;

    private static GhostReplayCatalog catalog;
    private static bool isLoadedForSession;
    private static readonly List<GhostRecording> sessionArchivedRecordings = new List<GhostRecording>();

    public static void Configure(GhostReplayCatalog replayCatalog)
    {
        catalog = replayCatalog;
    }

    public static void LoadForSession()
    {
        sessionArchivedRecordings.Clear();
        // The archive is marked loaded before reading, so a missing or unreadable file still
        // counts as loaded and GetArchivedRecordings will not retry.
        isLoadedForSession = true;

        if (!File.Exists(GetArchivePath()))
        {
            return;
        }

        try
        {
            string json = File.ReadAllText(GetArchivePath());
            GhostArchiveFile file = JsonUtility.FromJson<GhostArchiveFile>(json);

            if (file?.entries == null)
            {
                return;
            }

            // Reading stops at the cap even if the file holds more entries, and invalid entries
            // are not counted toward it.
            for (int i = 0; i < file.entries.Length && sessionArchivedRecordings.Count < MaxArchivedGhosts; i++)
            {
                GhostRecording recording = GhostRecordingSerializer.FromSerializable(file.entries[i], catalog);

                if (IsValidRecording(recording))
                {
                    sessionArchivedRecordings.Add(recording);
                }
            }
        }

        catch (Exception exception)
        {
            Debug.LogWarning($"Failed to load ghost archive: {exception.Message}");
        }
    }

    public static IReadOnlyList<GhostRecording> GetArchivedRecordings()
    {
        if (!isLoadedForSession)
        {
            LoadForSession();
        }

        return sessionArchivedRecordings;
    }

    public static void TryAdd(GhostRecording recording)
    {
        if (!IsValidRecording(recording))
        {
            return;
        }

        SerializableGhostRecording serialized = GhostRecordingSerializer.ToSerializable(recording, catalog);

        if (serialized == null)
        {
            return;
        }

        List<SerializableGhostRecording> entries = new List<SerializableGhostRecording>();

        // A read failure is logged and treated as an empty archive, so the save that follows
        // writes a file holding only the new entry.
        if (File.Exists(GetArchivePath()))
        {
            try
            {
                GhostArchiveFile file = JsonUtility.FromJson<GhostArchiveFile>(File.ReadAllText(GetArchivePath()));

                if (file?.entries != null)
                {
                    entries.AddRange(file.entries);
                }
            }

            catch (Exception exception)
            {
                Debug.LogWarning($"Failed to read ghost archive: {exception.Message}");
            }
        }

        entries.Add(serialized);
        // Sorts from highest score down so trimming from the end drops the lowest. With a cap of
        // 3, stored scores 90, 50 and 40 plus a new 60 keep 90, 60 and 50.
        entries.Sort((a, b) => b.score.CompareTo(a.score));

        while (entries.Count > MaxArchivedGhosts)
        {
            entries.RemoveAt(entries.Count - 1);
        }

        Save(entries);
    }

    private static void Save(List<SerializableGhostRecording> entries)
    {
        try
        {
            GhostArchiveFile file = new GhostArchiveFile
            {
                entries = entries.ToArray()
            };

            string json = JsonUtility.ToJson(file);
            File.WriteAllText(GetArchivePath(), json);
        }

        catch (Exception exception)
        {
            Debug.LogWarning($"Failed to save ghost archive: {exception.Message}");
        }
    }

    private static string GetArchivePath()
    {
        return Path.Combine(Application.persistentDataPath, FileName);
    }

    private static bool IsValidRecording(GhostRecording recording)
    {
        // A recording counts only if it has at least one frame or one shot event; one with only
        // audio or perk events is rejected.
        return recording != null && (recording.frames.Count > 0 || recording.shootEvents.Count > 0);
    }
}
