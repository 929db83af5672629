/*
 * Chooses one spawn point at random for the lifetime of this object and returns that same point on
 * every later query. The choice is made lazily by Awake or by whichever property is read first, so
 * a caller reading before Awake still gets a choice.
 */
using UnityEngine;

public class PlayerSpawnPoints : MonoBehaviour
{
    [SerializeField] private Transform[] spawnPoints;

    private Transform sessionSpawnPoint;
    private Vector3 sessionSpawnPosition;
    private bool hasSessionSpawn;

    public Transform SessionSpawnPoint
    {
        get
        {
            EnsureSessionSpawn();
            return sessionSpawnPoint;
        }
    }

    public Vector3 SessionSpawnPosition
    {
        get
        {
            EnsureSessionSpawn();
            return sessionSpawnPosition;
        }
    }

    private void Awake()
    {
        EnsureSessionSpawn();
    }

    private void EnsureSessionSpawn()
    {
        if (hasSessionSpawn)
        {
            return;
        }

        if (spawnPoints == null || spawnPoints.Length == 0)
        {
            sessionSpawnPoint = transform;
            sessionSpawnPosition = transform.position;
            hasSessionSpawn = true;
            return;
        }

        // The integer Random.Range excludes its upper bound, so 3 points give an index of 0 to 2.
        Transform candidate = spawnPoints[Random.Range(0, spawnPoints.Length)];
        // An empty slot in the array falls back to this object's own transform.
        sessionSpawnPoint = candidate != null ? candidate : transform;
        sessionSpawnPosition = sessionSpawnPoint.position;
        hasSessionSpawn = true;
    }
}
