using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps inactive instances per prefab, so enemies, orbs and projectiles that come and go all
/// round are reused instead of instantiated and destroyed each time.
/// </summary>
public static class ObjectPool
{
    private static readonly Dictionary<GameObject, List<GameObject>> pools =
        new Dictionary<GameObject, List<GameObject>>();

    /// <summary>
    /// Hands out a kept instance of the prefab, or a new one when none is kept, placed and active.
    /// </summary>
    public static GameObject Get(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        List<GameObject> kept = GetKept(prefab);

        while (kept.Count > 0)
        {
            GameObject instance = kept[kept.Count - 1];
            kept.RemoveAt(kept.Count - 1);

            // A scene load destroys kept instances along with the rest of the scene; those are
            // passed over.
            if (instance == null)
            {
                continue;
            }

            instance.transform.position = position;
            instance.transform.rotation = rotation;
            instance.SetActive(true);
            return instance;
        }

        GameObject created = Object.Instantiate(prefab, position, rotation);
        // An inactive prefab gives an inactive copy, and callers expect a live object.
        created.SetActive(true);
        return created;
    }

    /// <summary>
    /// Deactivates the instance and keeps it for the next Get of the same prefab.
    /// </summary>
    public static void Release(GameObject prefab, GameObject instance)
    {
        instance.SetActive(false);
        GetKept(prefab).Add(instance);
    }

    /// <summary>
    /// Creates inactive instances until count are kept, so the first spawns of a wave cost no
    /// instantiation.
    /// </summary>
    public static void Prewarm(GameObject prefab, int count)
    {
        List<GameObject> kept = GetKept(prefab);
        // Destroyed instances would otherwise count toward the target.
        kept.RemoveAll(instance => instance == null);

        while (kept.Count < count)
        {
            GameObject instance = Object.Instantiate(prefab);
            instance.SetActive(false);
            kept.Add(instance);
        }
    }

    private static List<GameObject> GetKept(GameObject prefab)
    {
        if (!pools.TryGetValue(prefab, out List<GameObject> kept))
        {
            kept = new List<GameObject>();
            pools[prefab] = kept;
        }

        return kept;
    }
}
