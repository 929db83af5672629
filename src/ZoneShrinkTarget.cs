/*
 * Marks one candidate zone rectangle through its BoxCollider2D, which Awake makes a trigger. It
 * also lists the targets a later branching phase may pick after this one.
 */
using UnityEngine;

// Цель сужения: один BoxCollider2D. Сама может содержать список Next Targets для ветвления.
[RequireComponent(typeof(BoxCollider2D))]
public class ZoneShrinkTarget : MonoBehaviour
{
    [SerializeField] private BoxCollider2D zoneCollider;

    [SerializeField] private ZoneShrinkTarget[] nextTargets;

    [SerializeField] private Color gizmoColor = new(1f, 0.85f, 0.2f, 0.35f);

    public ZoneShrinkTarget[] NextTargets => nextTargets;

    private void Awake()
    {
        if (zoneCollider == null)
        {
            TryGetComponent(out zoneCollider);
        }

        if (zoneCollider != null)
        {
            zoneCollider.isTrigger = true;
        }
    }

    /// <summary>
    /// Fetches the collider lazily, so bounds work even before Awake; with no collider it returns a
    /// zero-size box at the object's position.
    /// </summary>
    public Bounds GetWorldBounds()
    {
        if (zoneCollider == null)
        {
            TryGetComponent(out zoneCollider);
        }

        return zoneCollider != null ? zoneCollider.bounds : new Bounds(transform.position, Vector3.zero);
    }
}
