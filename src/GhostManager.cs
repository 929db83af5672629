/*
 * Spawns a fixed number of clickable ghost UI objects at random spots on a canvas, counts how many
 * remain and makes the survivors faster and smaller as that count drops. Ghosts report their
 * deaths through the static Instance, and reaching zero grants a ghost skin for the next run.
 * Start spawns them one at a time after a delay, while SpawnGhosts places the whole set at once.
 */
using System.Collections;
using UnityEngine;

public class GhostManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; ghosts call GhostDestroyed through it.
    /// </summary>
    public static GhostManager Instance;

    [Header("Префаб и количество")]
    public GameObject ghostPrefab;
    public int initialGhostCount = 10; // изначальное количество привидений

    private int aliveGhosts;
    private Canvas canvas;

    void Awake()
    {
        Instance = this;
        // Uses a Canvas on this object, else the first one found in the scene; ghosts are parented
        // to it.
        canvas = GetComponent<Canvas>();
        if (canvas == null)
            canvas = FindObjectOfType<Canvas>();
    }

    /// <summary>
    /// Пересчет сложности всех привидений
    /// </summary>
    public void UpdateDifficulty(int aliveCount)
    {
        // With 10 initial ghosts and 5 alive, progress is 0.5, speed is doubled and scale becomes
        // 0.75.
        float totalInitial = initialGhostCount;

        // progress = 1 когда убиты все, 0 когда все живы
        float progress = 1f - aliveCount / totalInitial;

        // speed: 1 → 3 (убили всех)
        float speedMult = 1f + progress * 2f;

        // scale: 1 → 0.5 (убили всех)
        float scaleMult = 1f - progress * 0.5f;

        // Searches the scene on every call, so ghosts spawned later keep their base values until
        // the next death.
        foreach (var ghost in FindObjectsOfType<GhostMenu>())
            ghost.SetDifficulty(speedMult, scaleMult);
    }

    void Start()
    {
        StartCoroutine(SpawnWithDelay());
    }

    IEnumerator SpawnWithDelay()
    {
        // небольшая задержка чтобы всё подгрузилось
        yield return new WaitForSeconds(1.5f);

        // сбрасываем счётчик на сцене
        aliveGhosts = initialGhostCount;

        for (int i = 0; i < initialGhostCount; i++)
        {
            Vector2 randomPos = GetRandomPosition();
            // Parenting to the canvas makes anchoredPosition a canvas-local offset.
            GameObject ghost = Instantiate(ghostPrefab, canvas.transform);
            RectTransform rt = ghost.transform as RectTransform;
            rt.anchoredPosition = randomPos;
            yield return new WaitForSeconds(0.25f);
        }
    }

    public void SpawnGhosts()
    {
        // сбрасываем счётчик на сцене
        aliveGhosts = initialGhostCount;

        for (int i = 0; i < initialGhostCount; i++)
        {
            Vector2 randomPos = GetRandomPosition();
            GameObject ghost = Instantiate(ghostPrefab, canvas.transform);
            RectTransform rt = ghost.transform as RectTransform;
            rt.anchoredPosition = randomPos;
        }
    }

    /// <summary>
    /// On a 1920 by 1080 canvas this returns x between -910 and 910 and y between -490 and 490.
    /// That is the same padded area GhostMenu keeps ghosts inside.
    /// </summary>
    Vector2 GetRandomPosition()
    {
        Vector2 size = canvas.GetComponent<RectTransform>().rect.size;
        float padding = 50f; // чтобы не спавнилась за краем экрана
        float minX = -size.x / 2f + padding;
        float maxX = size.x / 2f - padding;
        float minY = -size.y / 2f + padding;
        float maxY = size.y / 2f - padding;
        return new Vector2(Random.Range(minX, maxX), Random.Range(minY, maxY));
    }

    /// <summary>
    /// Called by each ghost as its death animation ends. The reward fires once the count reaches
    /// zero.
    /// </summary>
    public void GhostDestroyed()
    {
        aliveGhosts--;
        UpdateDifficulty(aliveGhosts);
        if (aliveGhosts <= 0)
            GetReward();
    }

    void GetReward()
    {
        GhostCosmeticReward.GrantGhostSkinForNextRun();
    }
}
