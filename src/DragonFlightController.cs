/*
 * Flies a segmented dragon boss. The head steers toward generated waypoints and leaves a trail of
 * recorded poses, and each body segment is placed on that trail at its cumulative spacing behind
 * the head. Random non-tail segments and finally the head are tinted as targets. Each
 * TargetDefeated call advances to the next target, and defeating the head sends the dragon toward
 * awayPoint. Until then, the tail fires growing volleys of homing projectiles at random intervals.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using TMPro;
using Random = UnityEngine.Random;

public class DragonFlightController : MonoBehaviour
{
    public Transform CurrentTarget { get; private set; }

    [Header("Настройки тела")]
    public Transform head;
    public List<Transform> bodySegments;
    public float segmentSpacing = 2f;
    /// <summary>
    /// One spacing per body segment, measured along the head's path from the previous segment (the
    /// head for segment 0); Start refills it with segmentSpacing when the count does not match.
    /// </summary>
    public List<float> segmentSpacings;
    public float speed = 10f;
    public float turnSpeed = 4f;
    public float rotationLerpSpeed = 5f;

    [Header("Настройки вращения")]
    public Vector3 rotationOffset;

    [Header("Настройки пути")]
    public float yLow = 5f;
    public float yMed = 15f;
    public float yHigh = 25f;
    public float forwardDistance = 15f;
    public float lateralWander = 10f;
    public float waypointTolerance = 2f;
    [Range(10f, 80f)] public float maxPitchAngle = 45f;
    public float maxRadius = 90f;

    [Header("Away Mode (победа)")]
    public Transform awayPoint;
    public float awaySpeedMultiplier = 2f;
    private bool isFlyingAway = false;

    [Header("Механика целей (URP)")]
    public int segmentsToDefeatCount = 2;
    /// <summary>
    /// Counts defeated non-head targets; the head becomes the target once this reaches
    /// segmentsToDefeatCount or no candidates remain.
    /// </summary>
    private int defeatedSegmentsSoFar = 0;
    /// <summary>
    /// Candidate target segments: a copy of bodySegments without the last entry, the tail that
    /// fires, so the tail is never picked.
    /// </summary>
    private List<Transform> availableSegments;
    public Color targetColor = Color.red;
    /// <summary>
    /// Remembers each renderer's first-seen _BaseColor so un-highlighting restores it even after
    /// repeated highlighting.
    /// </summary>
    private Dictionary<Renderer, Color> originalColors = new Dictionary<Renderer, Color>();
    
    [Header("Механика стрельбы")]
    public GameObject projectilePrefab;
    public Transform playerTransform;
    public float minShotInterval = 3f;
    public float maxShotInterval = 7f;

    [Header("Случайность и прогрессия выстрела")]
    public int minProjectilesPerShot = 2;
    public int maxProjectilesPerShot = 5;
    [Tooltip("Минимальный и максимальный прирост снарядов после каждого залпа")]
    public int minProjectilesIncrease = 0;
    public int maxProjectilesIncrease = 2;
    public float minProjectileSpeed = 15f;
    public float maxProjectileSpeed = 25f;
    public float minSpreadDuration = 0.8f;
    public float maxSpreadDuration = 1.5f;
    public float initialSpreadRadius = 5f;
    public float playerOffsetRadius = 3f;

    // Прогрессия снарядов
    private int currentBonusProjectiles = 0;

    /// <summary>
    /// Head poses with the newest at index 0, sampled roughly every 0.1 units of travel; rotHistory
    /// stays index-aligned with posHistory.
    /// </summary>
    private List<Vector3> posHistory = new List<Vector3>();
    private List<Quaternion> rotHistory = new List<Quaternion>();
    private float shootTimer;
    private Vector3 currentWaypoint;
    /// <summary>
    /// Cycles 1, 2, 3, 0 to choose yMed, yHigh, yMed, yLow in turn.
    /// </summary>
    private int heightPhase = 0;
    private float totalBodyLength;
    public GameObject warning;
    public TMP_Text hints;

    void Start()
    {
        // Seeding one pose lets RecordHistory compare against posHistory[0] on the first frame.
        // Start also needs at least one body segment for the RemoveAt below.
        posHistory.Add(head.position);
        rotHistory.Add(head.rotation);
        availableSegments = new List<Transform>(bodySegments);
        
        availableSegments.RemoveAt(availableSegments.Count - 1);

        if (segmentSpacings == null || segmentSpacings.Count != bodySegments.Count)
        {
            segmentSpacings = new List<float>();
            for (int i = 0; i < bodySegments.Count; i++) segmentSpacings.Add(segmentSpacing);
        }

        // With default spacings of 2 and, say, five segments, the body length is 10, which sizes
        // the history buffer in RecordHistory.
        totalBodyLength = 0;
        foreach (var s in segmentSpacings) totalBodyLength += s;

        SetNextWaypoint();
        SelectNextTarget();

        shootTimer = Random.Range(minShotInterval, maxShotInterval);
    }

    void Update()
    {
        // The order matters: the head moves, its new pose is recorded, and then the segments read
        // that updated history in the same frame.
        MoveHead();
        RecordHistory();
        MoveBodySegments();

        // Shooting stops for good once FlyAway has started, because nothing clears isFlyingAway.
        if (!isFlyingAway)
        {
            shootTimer -= Time.deltaTime;
            if (shootTimer <= 0)
            {
                ShootFromTail();
                shootTimer = Random.Range(minShotInterval, maxShotInterval);
            }
        }
    }

    void ShootFromTail()
    {
        if (projectilePrefab == null || bodySegments.Count == 0 || playerTransform == null) return;

        Transform tail = bodySegments[bodySegments.Count - 1];
        
        // Кол-во спаунящихся снарядов = случайный параметр + бонус прогрессии
        int projectilesCount = Random.Range(minProjectilesPerShot, maxProjectilesPerShot + 1) + currentBonusProjectiles;

        for (int i = 0; i < projectilesCount; i++)
        {
            GameObject go = Instantiate(projectilePrefab, tail.position, tail.rotation);
            DragonProjectile proj = go.GetComponent<DragonProjectile>();

            // A spawned prefab without a DragonProjectile component still appears, but it gets no
            // target or speed.
            if (proj != null)
            {
                float randomSpeed = Random.Range(minProjectileSpeed, maxProjectileSpeed);
                float randomSpreadDuration = Random.Range(minSpreadDuration, maxSpreadDuration);

                proj.Initialize(
                    playerTransform, 
                    initialSpreadRadius, 
                    randomSpreadDuration, 
                    randomSpeed, 
                    playerOffsetRadius
                );
            }
        }

        // ПРОГРЕССИЯ: Прибавляем случайное число из заданного диапазона для следующего выстрела
        int increase = Random.Range(minProjectilesIncrease, maxProjectilesIncrease + 1);
        currentBonusProjectiles += increase;
        warning.SetActive(true);
        
        Debug.Log($"Залп произведен. Снарядов: {projectilesCount}. Случайный бонус на след. раз: +{increase} (Всего бонусов: {currentBonusProjectiles})");
    }

    void SelectNextTarget()
    {
        if (defeatedSegmentsSoFar < segmentsToDefeatCount && availableSegments.Count > 0)
        {
            // Picks uniformly among the remaining candidates and removes the pick, so no segment
            // is targeted twice.
            int rnd = Random.Range(0, availableSegments.Count);
            CurrentTarget = availableSegments[rnd];
            availableSegments.RemoveAt(rnd);
        }
        else
        {
            CurrentTarget = head;
        }

        SetTargetVisual(CurrentTarget, true);
    }

    public void TargetDefeated()
    {
        // The current target's tint is reverted before the next one is highlighted, so only one
        // target shows the target color at a time.
        SetTargetVisual(CurrentTarget, false);

        if (CurrentTarget == head)
        {
            FlyAway();
        }
        else
        {
            defeatedSegmentsSoFar++;
            SelectNextTarget();
        }
    }

    private void SetTargetVisual(Transform target, bool isActive)
    {
        if (target == null) return;

        // Touching Renderer.material gives each renderer its own material instance, so tinting one
        // segment leaves others that share the asset unchanged.
        Renderer[] rends = target.GetComponentsInChildren<Renderer>();
        foreach (var rend in rends)
        {
            if (isActive)
            {
                // The original color is stored only the first time, so highlighting an already-red
                // renderer does not record red as its original.
                if (!originalColors.ContainsKey(rend)) originalColors[rend] = rend.material.GetColor("_BaseColor");
                rend.material.SetColor("_BaseColor", targetColor);
            }
            else
            {
                if (originalColors.ContainsKey(rend)) rend.material.SetColor("_BaseColor", originalColors[rend]);
            }
        }
    }

    public void FlyAway()
    {
        // Without an awayPoint, the dragon keeps circling after the head is defeated, although its
        // target tint has already been removed.
        if (awayPoint != null)
        {
            isFlyingAway = true;
            speed *= awaySpeedMultiplier;
        }
    }

    void MoveHead()
    {
        // While flying away, the head steers straight at awayPoint and no new waypoints are
        // generated.
        Vector3 targetPos = isFlyingAway ? awayPoint.position : currentWaypoint;
        Vector3 direction = (targetPos - head.position).normalized;
        
        if (direction != Vector3.zero)
        {
            Quaternion lookRotation = Quaternion.LookRotation(direction);
            // Slerp by turnSpeed times deltaTime turns only part of the way each frame, and the
            // head always moves along its current forward, so the flight path curves instead of
            // snapping toward the target.
            head.rotation = Quaternion.Slerp(head.rotation, lookRotation, turnSpeed * Time.deltaTime);
        }

        head.position += head.forward * speed * Time.deltaTime;

        if (!isFlyingAway && Vector3.Distance(head.position, currentWaypoint) < waypointTolerance)
        {
            SetNextWaypoint();
        }
    }

    void RecordHistory()
    {
        // Samples are added only after the head moves more than 0.1 units, so history spacing does
        // not depend on frame rate and a hovering head adds nothing.
        if (Vector3.Distance(head.position, posHistory[0]) > 0.1f)
        {
            posHistory.Insert(0, head.position);
            rotHistory.Insert(0, head.rotation);
            // Buffer size is the body length in 0.1 steps plus 20 spare samples: for a length of
            // 10 that is 100 + 20 = 120 poses; the oldest pose is dropped past that.
            int maxHistory = Mathf.CeilToInt(totalBodyLength / 0.1f) + 20;
            if (posHistory.Count > maxHistory)
            {
                posHistory.RemoveAt(posHistory.Count - 1);
                rotHistory.RemoveAt(rotHistory.Count - 1);
            }
        }
    }

    void MoveBodySegments()
    {
        // Builds running totals of the spacings: spacings 2, 2, 3 give target distances 2, 4 and 7
        // behind the head.
        List<float> segmentDistances = new List<float>();
        float currentSum = 0;
        for (int i = 0; i < segmentSpacings.Count; i++)
        {
            currentSum += segmentSpacings[i];
            segmentDistances.Add(currentSum);
        }

        float pathDist = 0;
        int currentHistoryIndex = 0;

        for (int i = 0; i < bodySegments.Count; i++)
        {
            float targetDist = segmentDistances[i];
            // Walks the history once for all segments, adding the distance between consecutive
            // samples until the path length reaches the segment's target distance. If the history
            // is too short, the segment stops at the oldest sample.
            while (currentHistoryIndex < posHistory.Count - 1 && pathDist < targetDist)
            {
                pathDist += Vector3.Distance(posHistory[currentHistoryIndex], posHistory[currentHistoryIndex + 1]);
                currentHistoryIndex++;
            }

            if (currentHistoryIndex < posHistory.Count)
            {
                bodySegments[i].position = posHistory[currentHistoryIndex];
                
                // Применяем наш кастомный поворот (rotationOffset) к истории ротации головы
                Quaternion historyRot = rotHistory[currentHistoryIndex] * Quaternion.Euler(rotationOffset);
                
                bodySegments[i].rotation = Quaternion.Slerp(
                    bodySegments[i].rotation, 
                    historyRot, 
                    Time.deltaTime * rotationLerpSpeed
                );
            }
        }
    }

    void SetNextWaypoint()
    {
        heightPhase = (heightPhase + 1) % 4;
        float targetY = (heightPhase == 0) ? yLow : (heightPhase == 1) ? yMed : (heightPhase == 2) ? yHigh : yMed;

        // Flattens the head's heading so the waypoint lies ahead horizontally. When the head
        // points almost straight up or down, the flattened vector becomes near zero and this
        // object's forward is used instead.
        Vector3 forwardFlat = new Vector3(head.forward.x, 0, head.forward.z).normalized;
        if (forwardFlat.sqrMagnitude < 0.1f) forwardFlat = transform.forward;

        // Moves the waypoint sideways, perpendicular to the heading, by a random amount between
        // -lateralWander and +lateralWander.
        Vector3 sideMove = Vector3.Cross(Vector3.up, forwardFlat).normalized * Random.Range(-lateralWander, lateralWander);
        Vector3 proposedPos = head.position + (forwardFlat * forwardDistance) + sideMove;
        proposedPos.y = targetY;

        // Keeps waypoints within maxRadius of this object's position, measured in 3D: a proposal
        // 120 units away with maxRadius 90 is pulled back along the same line to 90 units, which
        // can also change its height.
        Vector3 direction = proposedPos - transform.position;
        if (direction.magnitude > maxRadius)
        {
            proposedPos = transform.position + (direction.normalized * maxRadius);
        }

        currentWaypoint = proposedPos;
    }
}
