/*
 * Runs the snowball stage as a state machine. Start scatters snowball prefabs around this object
 * and starts a countdown. In Collecting, balls that hit this object faster than their stored
 * normal speed are destroyed and counted. Reaching the quota moves the object to groundPos and
 * waits in Ready for the player to press E nearby. The Minigame state asks for a set number of
 * mouse turns around the screen center before a timer runs out, widening the camera FOV and
 * scrubbing an animation with progress. Success goes to Finished and tells MinigameManager, a
 * timeout returns to Ready for another try, and running out of collection time goes to Failed.
 */
using UnityEngine;
using System.Collections.Generic;
using StarterAssets; 
using TMPro;
using UnityEngine.InputSystem;
using Cinemachine;

public class SnowBallCatcher : MonoBehaviour
{
    [Header("Spawning Settings")]
    public GameObject snowBallPrefab;
    public int spawnCount = 10;
    public float spawnRadius = 5f;
    
    [Header("Time Limits")]
    public float collectionTimeLimit = 90f;
    /// <summary>
    /// Counts down from collectionTimeLimit only while isCollectionActive is true; it is never
    /// refilled, so the collection stage has a single time budget.
    /// </summary>
    private float collectionTimer;
    private bool isCollectionActive = false;
    public int requiredToUnlock = 10;
    private List<GameObject> spawnedSnowBalls = new List<GameObject>();

    [Header("Statistics")]
    public int destroyedCount = 0;

    [Header("Interaction Settings")]
    public float interactionRadius = 3f;
    public Transform playerTransform;
    public MonoBehaviour[] playerScriptsToDisable; 

    public float timeLimit = 10f;
    public int requiredRotations = 10;
    
    [Header("Minigame Visuals")]
    [Tooltip("Стартовый FOV")]
    public float minFov = 60f;
    [Tooltip("Конечный FOV при завершении всех оборотов")]
    public float maxFov = 90f;
    [Header("Minigame Settings")]
    public GameObject minigameCamera;
    [Tooltip("Точное имя стейта (State) анимации в Animator")]
    public string minigameAnimationState = "YourStateName"; 
    [Tooltip("Индекс слоя в аниматоре")]
    public int animationLayerIndex = 3;
    
    private float minigameTimer;
    private float accumulatedAngle = 0f;
    /// <summary>
    /// Mouse angle from the previous frame, in degrees around the screen center, used to measure
    /// how far the cursor turned since then.
    /// </summary>
    private float previousAngle = 0f;
    private Animator playerAnimator;
    private Camera minigameStandardCam;
    private CinemachineVirtualCamera minigameCVCam;
    public TMP_Text hints;
    public Vector3 groundPos;

    /// <summary>
    /// Finished and Failed are end states: Update does nothing in them and no code leaves them.
    /// </summary>
    private enum State { Collecting, Ready, Minigame, Finished, Failed }
    private State currentState = State.Collecting;

    void Start()
    {
        SpawnSnowBalls();
        collectionTimer = collectionTimeLimit;
        isCollectionActive = true;
    }

    void SpawnSnowBalls()
    {
        if (snowBallPrefab == null)
        {
            Debug.LogWarning("Префаб снежка не назначен в SnowBallCatcher!");
            return;
        }

        for (int i = 0; i < spawnCount; i++)
        {
            Vector2 circlePoint = Random.insideUnitCircle * spawnRadius;
            // Spreads the balls over a flat disc of radius spawnRadius, 2 units above this object.
            Vector3 spawnPos = transform.position + new Vector3(circlePoint.x, 2f, circlePoint.y);

            GameObject newBall = Instantiate(snowBallPrefab, spawnPos, Quaternion.identity);
            spawnedSnowBalls.Add(newBall);
        }
    }

    void Update()
    {
        switch (currentState)
        {
            case State.Collecting:
                UpdateCollectionTimer();
                // Checked after the timer, so if the timer runs out on the same frame the state is
                // already Failed, and the check still runs this frame.
                if (destroyedCount >= requiredToUnlock)
                {
                    isCollectionActive = false;
                    currentState = State.Ready;
                    Debug.Log("Снежки собраны! Переход к мини-игре.");
                    hints.text = "Добейте дракона (кнопка E рядом с ним)";
                    // Moving the object also moves the centre used by the interaction distance
                    // check in Ready.
                    transform.position = groundPos;
                }
                break;

            case State.Ready:
                CheckPlayerInteraction();
                break;

            case State.Minigame:
                UpdateMinigame();
                break;

            case State.Finished:
            case State.Failed:
                break;
        }
    }

    void UpdateCollectionTimer()
    {
        if (!isCollectionActive) return;

        collectionTimer -= Time.deltaTime;
        if (collectionTimer <= 0f)
        {
            FailCollection();
        }
    }

    /// <summary>
    /// Destroys the balls still tracked in the list; balls already destroyed by a catch were
    /// removed from it in OnCollisionEnter.
    /// </summary>
    void FailCollection()
    {
        isCollectionActive = false;
        currentState = State.Failed;
        Debug.Log("Время вышло! Поиск провален.");
        hints.text = "Вы проиграли";
        foreach (GameObject ball in spawnedSnowBalls)
        {
            if (ball != null)
                Destroy(ball);
        }
        spawnedSnowBalls.Clear();
    }

    void CheckPlayerInteraction()
    {
        if (playerTransform == null) return;

        float dist = Vector3.Distance(transform.position, playerTransform.position);
        if (dist <= interactionRadius)
        {
            // Both conditions must hold on the same frame: within interactionRadius and E pressed
            // this frame, not merely held.
            if (Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame)
            {
                StartMinigame();
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (currentState == State.Collecting && collision.gameObject.CompareTag("SnowBall"))
        {
            ChaosBall cb = collision.gameObject.GetComponent<ChaosBall>();
            // Only balls above their normal speed count, such as one just thrown by
            // SnowBallPicker, which triples its speed. A ball drifting at its normal speed just
            // bounces off.
            if (cb != null && cb.speed > cb.speedNormal)
            {
                spawnedSnowBalls.Remove(collision.gameObject);
                Destroy(collision.gameObject);
                destroyedCount++;
            }
        }
    }

    void StartMinigame()
    {
        hints.text = "Сделайте 10 оборотов мышью";
        currentState = State.Minigame;
        minigameTimer = timeLimit;
        // The start angle is taken further down, so the first minigame frame measures only the
        // turn since the minigame started.
        accumulatedAngle = 0f;

        if (playerTransform != null)
        {
            ThirdPersonController controller = playerTransform.GetComponent<ThirdPersonController>();
            if (controller != null)
            {
                controller.StopPlayer();
            }
            
            playerAnimator = playerTransform.GetComponent<Animator>();
            if (playerAnimator != null)
            {
                playerAnimator.SetLayerWeight(animationLayerIndex, 1f);
                // Starting at normalized time 0 matches progress 0; UpdateMinigame then scrubs
                // this state to the current progress each frame.
                playerAnimator.Play(minigameAnimationState, animationLayerIndex, 0f);
            }
        }
        
        if (minigameCamera != null)
        {
            minigameStandardCam = minigameCamera.GetComponent<Camera>();
            minigameCVCam = minigameCamera.GetComponent<CinemachineVirtualCamera>();
            
            if (minigameStandardCam != null) minigameStandardCam.fieldOfView = minFov;
            if (minigameCVCam != null) minigameCVCam.m_Lens.FieldOfView = minFov;
        }

        Vector2 currentMousePos = GetMousePosition();
        Vector2 screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
        // Atan2 gives the cursor's angle around the screen centre in degrees, from -180 to 180.
        previousAngle = Mathf.Atan2(currentMousePos.y - screenCenter.y, currentMousePos.x - screenCenter.x) * Mathf.Rad2Deg;

        // Turns off the listed player scripts and frees the cursor so the mouse can circle the
        // screen. EndMinigame re-enables them and locks the cursor again.
        foreach (var script in playerScriptsToDisable)
        {
            if (script != null) script.enabled = false;
        }
        
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    void UpdateMinigame()
    {
        minigameTimer -= Time.deltaTime;

        if (minigameTimer <= 0f)
        {
            hints.text = "Вы проиграли";
            EndMinigame(false);
            return;
        }

        Vector2 currentMousePos = GetMousePosition();
        Vector2 screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
        
        float currentAngle = Mathf.Atan2(currentMousePos.y - screenCenter.y, currentMousePos.x - screenCenter.x) * Mathf.Rad2Deg;

        // DeltaAngle takes the shortest signed step, so crossing the ±180 seam does not count a
        // full turn. From 170 to -170, the step is +20, not -340.
        float deltaAngle = Mathf.DeltaAngle(previousAngle, currentAngle);
        accumulatedAngle += deltaAngle;
        previousAngle = currentAngle;

        float requiredDegrees = requiredRotations * 360f;
        // Turning backwards subtracts from the sum, and only its magnitude counts. With
        // requiredRotations 10, the goal is 3600 degrees, and 1800 accumulated gives a progress of
        // 0.5.
        float progress = Mathf.Clamp01(Mathf.Abs(accumulatedAngle) / requiredDegrees);

        // With the defaults, a progress of 0.5 gives an FOV of 75, halfway from 60 to 90.
        float targetFov = Mathf.Lerp(minFov, maxFov, progress);
        if (minigameStandardCam != null) minigameStandardCam.fieldOfView = targetFov;
        if (minigameCVCam != null) minigameCVCam.m_Lens.FieldOfView = targetFov;

        if (playerAnimator != null && !string.IsNullOrEmpty(minigameAnimationState))
        {
            // Plays the state paused at normalized time equal to progress, so the pose follows the
            // mouse instead of running on its own clock.
            playerAnimator.Play(minigameAnimationState, animationLayerIndex, progress);
        }

        if (Mathf.Abs(accumulatedAngle) >= requiredDegrees)
        {
            EndMinigame(true);
        }
    }

    void EndMinigame(bool isWin)
    {
        foreach (var script in playerScriptsToDisable)
        {
            if (script != null) script.enabled = true;
        }

        if (playerAnimator != null)
        {
            playerAnimator.SetLayerWeight(animationLayerIndex, 0f);
        }
        
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        if (isWin)
        {
            currentState = State.Finished;                       
            Win();
        }
        else
        {
            // Back to Ready keeps the ball quota met, so pressing E near the object starts a fresh
            // minigame with a full timer.
            currentState = State.Ready;
        }
    }

    void Win()
    {
        hints.text = "Победа!";
        if (MinigameManager.Instance != null)
        {
            MinigameManager.Instance.OnSnowballsDefeated();
        }
    }

    /// <summary>
    /// Returns the screen origin when no mouse is present, which keeps the angle constant and adds
    /// no turning.
    /// </summary>
    Vector2 GetMousePosition()
    {
        if (Mouse.current != null)
        {
            return Mouse.current.position.ReadValue();
        }
        return Vector2.zero;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, spawnRadius);
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, interactionRadius);
    }
}
