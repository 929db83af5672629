/*
 * Converts ghost recordings to JSON-friendly records that store asset names in place of asset
 * references, and back again. Names are resolved through GhostReplayCatalog. Frames are copied as
 * they are. The score is computed once at save time so the archive can sort entries without
 * rebuilding recordings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableGhostShootEvent
{
    public float time;
    public Vector2 firePosition;
    public Vector2 direction;
    /// <summary>
    /// Stores the weapon by asset name, or null when the shot had no weapon.
    /// </summary>
    public string weaponDataName;
}

[Serializable]
public class SerializableGhostAudioEvent
{
    public float time;
    public string clipName;
    public float volume;
    public float pitch;
}

[Serializable]
public class SerializableGhostPerkEvent
{
    public float time;
    public string perkName;
}

[Serializable]
public class SerializableGhostRecording
{
    public GhostFrame[] frames;
    public SerializableGhostShootEvent[] shootEvents;
    public SerializableGhostAudioEvent[] audioEvents;
    public SerializableGhostPerkEvent[] perkEvents;
    public string weaponDataName;
    public float duration;
    public int levelReached;
    public int killCount;
    /// <summary>
    /// Written from ComputeScore when saving, and never read back by FromSerializable.
    /// </summary>
    public float score;
}

[Serializable]
public class GhostArchiveFile
{
    /// <summary>
    /// Wraps the entries in a class, because JsonUtility cannot serialize a bare array as the
    /// top-level value.
    /// </summary>
    public SerializableGhostRecording[] entries;
}

public static class GhostRecordingSerializer
{
    /// <summary>
    /// Returns null for a null recording, which TryAdd treats as nothing to save. The shot, audio
    /// and perk lists must be non-null, since their Count is read directly.
    /// </summary>
    public static SerializableGhostRecording ToSerializable(GhostRecording recording, GhostReplayCatalog catalog)
    {
        if (recording == null)
        {
            return null;
        }

        catalog?.EnsureBuilt();

        SerializableGhostShootEvent[] shootEvents = new SerializableGhostShootEvent[recording.shootEvents.Count];

        for (int i = 0; i < shootEvents.Length; i++)
        {
            GhostShootEvent source = recording.shootEvents[i];
            shootEvents[i] = new SerializableGhostShootEvent
            {
                time = source.time,
                firePosition = source.firePosition,
                direction = source.direction,
                weaponDataName = source.weaponData != null ? source.weaponData.name : null
            };
        }

        SerializableGhostAudioEvent[] audioEvents = new SerializableGhostAudioEvent[recording.audioEvents.Count];

        for (int i = 0; i < audioEvents.Length; i++)
        {
            GhostAudioEvent source = recording.audioEvents[i];
            audioEvents[i] = new SerializableGhostAudioEvent
            {
                time = source.time,
                clipName = source.clip != null ? source.clip.name : null,
                volume = source.volume,
                pitch = source.pitch
            };
        }

        SerializableGhostPerkEvent[] perkEvents = new SerializableGhostPerkEvent[recording.perkEvents.Count];

        for (int i = 0; i < perkEvents.Length; i++)
        {
            GhostPerkEvent source = recording.perkEvents[i];
            perkEvents[i] = new SerializableGhostPerkEvent
            {
                time = source.time,
                perkName = source.perk != null ? source.perk.name : null
            };
        }

        return new SerializableGhostRecording
        {
            frames = recording.frames.ToArray(),
            shootEvents = shootEvents,
            audioEvents = audioEvents,
            perkEvents = perkEvents,
            weaponDataName = recording.weaponData != null ? recording.weaponData.name : null,
            duration = recording.duration,
            levelReached = recording.levelReached,
            killCount = recording.killCount,
            score = recording.ComputeScore()
        };
    }

    /// <summary>
    /// Any missing array leaves the matching list as the recording creates it, and names the
    /// catalog cannot resolve become null references.
    /// </summary>
    public static GhostRecording FromSerializable(SerializableGhostRecording data, GhostReplayCatalog catalog)
    {
        if (data == null)
        {
            return null;
        }

        catalog?.EnsureBuilt();

        GhostRecording recording = new GhostRecording
        {
            duration = data.duration,
            levelReached = data.levelReached,
            killCount = data.killCount,
            weaponData = catalog != null ? catalog.FindWeapon(data.weaponDataName) : null
        };

        if (data.frames != null)
        {
            recording.frames.AddRange(data.frames);
        }

        if (data.shootEvents != null)
        {
            for (int i = 0; i < data.shootEvents.Length; i++)
            {
                SerializableGhostShootEvent source = data.shootEvents[i];
                recording.shootEvents.Add(new GhostShootEvent
                {
                    time = source.time,
                    firePosition = source.firePosition,
                    direction = source.direction,
                    weaponData = catalog != null ? catalog.FindWeapon(source.weaponDataName) : null
                });
            }
        }

        if (data.audioEvents != null)
        {
            for (int i = 0; i < data.audioEvents.Length; i++)
            {
                SerializableGhostAudioEvent source = data.audioEvents[i];
                recording.audioEvents.Add(new GhostAudioEvent
                {
                    time = source.time,
                    clip = catalog != null ? catalog.FindAudio(source.clipName) : null,
                    volume = source.volume,
                    pitch = source.pitch
                });
            }
        }

        if (data.perkEvents != null)
        {
            for (int i = 0; i < data.perkEvents.Length; i++)
            {
                SerializableGhostPerkEvent source = data.perkEvents[i];
                // An unresolved perk stays as an event with a null perk, which ProcessPerkEvents
                // passes over while still advancing its cursor.
                recording.perkEvents.Add(new GhostPerkEvent
                {
                    time = source.time,
                    perk = catalog != null ? catalog.FindPerk(source.perkName) : null
                });
            }
        }

        return recording;
    }
}
