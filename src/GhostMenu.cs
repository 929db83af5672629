/*
 * Wanders a ghost UI element across its canvas, turning away from the mouse cursor when the cursor
 * comes within a radius and bouncing off the padded canvas edges. A click starts the "Die"
 * animation trigger and freezes movement. OnDieAnimationComplete then reports to GhostManager and
 * destroys the ghost. GhostManager changes speed and size through SetDifficulty, and the sprite
 * animator reads MoveDirection, CurrentSpeed and IsDying.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GhostMenu : MonoBehaviour, IPointerClickHandler
{
    [Header("Движение")]
    public float moveSpeed = 200f;
    public float minDirectionChangeTime = 1f;
    public float maxDirectionChangeTime = 3f;

    [Header("Избегание курсора")]
    public float avoidanceRadius = 150f;
    public float avoidanceSmoothTime = 0.5f;

    [Header("Эффекты")]
    public Animator animator;

    private Vector2 direction;
    private float changeTimer;
    private RectTransform rectTransform;
    private Canvas canvas;
    private Vector2 canvasSize;
    private float originalSpeed;

    private bool isDying = false;

    public Vector2 MoveDirection => direction;
    public float CurrentSpeed => moveSpeed;
    public bool IsDying => isDying;

    void Awake()
    {
        // Saved once, before GhostManager can set the difficulty of a ghost made this frame, so
        // SetDifficulty scales from the base speed rather than compounding.
        originalSpeed = moveSpeed;
    }

    /// <summary>
    /// The canvas size is read once here; the edge bounds in Update use this snapshot.
    /// </summary>
    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();
        RectTransform canvasRect = canvas.GetComponent<RectTransform>();
        canvasSize = canvasRect.rect.size;
        direction = Random.insideUnitCircle.normalized;
        changeTimer = Random.Range(minDirectionChangeTime, maxDirectionChangeTime);
    }

    void Update()
    {
        if (isDying) return;

        // конвертируем позицию курсора в локальные координаты канваса
        Vector2 mousePos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvas.transform as RectTransform,
            Input.mousePosition,
            canvas.worldCamera,
            out mousePos);

        Vector2 currentPos = rectTransform.anchoredPosition;
        float distToCursor = Vector2.Distance(currentPos, mousePos);

        // The lower bound avoids normalizing a near-zero vector when the cursor sits on the ghost.
        if (distToCursor < avoidanceRadius && distToCursor > 0.01f)
        {
            // плавно разворачиваемся от курсора
            Vector2 awayDir = (currentPos - mousePos).normalized;
            // At 60 fps with a 0.5 s smooth time, each frame moves direction about 3% toward
            // awayDir. Normalizing restores unit length after the blend. The timer set to 0.5
            // keeps this heading for half a second after the cursor leaves the radius.
            direction = Vector2.Lerp(direction, awayDir, Time.deltaTime / avoidanceSmoothTime).normalized;
            changeTimer = 0.5f;
        }
        else
        {
            changeTimer -= Time.deltaTime;
            if (changeTimer <= 0f)
            {
                direction = Random.insideUnitCircle.normalized;
                changeTimer = Random.Range(minDirectionChangeTime, maxDirectionChangeTime);
            }
        }

        Vector2 move = direction * moveSpeed * Time.deltaTime;
        currentPos += move;

        // границы с отступом 50пкс
        float padding = 50f;
        float halfWidth = canvasSize.x / 2f - padding;
        float halfHeight = canvasSize.y / 2f - padding;

        // Abs points the direction back inward rather than flipping its sign, so a ghost clamped
        // at an edge cannot be turned outward again.
        if (currentPos.x < -halfWidth)
        {
            currentPos.x = -halfWidth;
            direction.x = Mathf.Abs(direction.x);
        }
        if (currentPos.x > halfWidth)
        {
            currentPos.x = halfWidth;
            direction.x = -Mathf.Abs(direction.x);
        }
        if (currentPos.y < -halfHeight)
        {
            currentPos.y = -halfHeight;
            direction.y = Mathf.Abs(direction.y);
        }
        if (currentPos.y > halfHeight)
        {
            currentPos.y = halfHeight;
            direction.y = -Mathf.Abs(direction.y);
        }

        rectTransform.anchoredPosition = currentPos;
    }

    /// <summary>
    /// Scales from the speed saved in Awake, so repeated calls replace each other rather than
    /// compound.
    /// </summary>
    public void SetDifficulty(float speedMult, float scaleMult)
    {
        moveSpeed = originalSpeed * speedMult;
        transform.localScale = Vector3.one * scaleMult;
    }

    /// <summary>
    /// The isDying guard makes only the first click fire the trigger.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (!isDying)
        {
            isDying = true;
            animator.SetTrigger("Die");
        }
    }

    public void OnDieAnimationComplete()
    {
        GhostManager.Instance.GhostDestroyed();
        Destroy(gameObject);
    }
}
