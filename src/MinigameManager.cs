/*
 * Runs the scene's minigame script as a singleton. StartSequence locks the cursor and starts the
 * dragon routine, which lowers the player to ground level, waits out the intro, and then activates
 * the dragon fight. OnDragonDefeated reveals an item that the player picks up with E when close
 * enough. That pickup starts the snowball routine, and OnSnowballsDefeated drops the dragon's
 * parts under physics. It also handles Escape, quitting and a shared volume slider.
 */
using System.Collections;
using StarterAssets;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class MinigameManager : MonoBehaviour
{
    [Header("Ссылки на мини-игры (Root-объекты)")]
    [Tooltip("Объект, на котором висит DragonFlightController или другая логика")]
    public GameObject dragonMinigameRoot;
    [Tooltip("Объект, на котором висит SnowBallCatcher")]
    public GameObject snowballMinigameRoot;
    [FormerlySerializedAs("sosalMiniGameTool")] public ConeDestroyer dragonMiniGameTool;
    [FormerlySerializedAs("ebalMiniGameTool")] public SnowBallPicker snowballMiniGameTool;
    
    [Header("Интерактивный объект (Предмет)")]
    [Tooltip("Объект, который появится после вмешательства дракона")]
    public GameObject interactableObject;
    public Transform playerTransform;
    public static MinigameManager Instance { get; private set; }
    
    [Header("Тайминги событий (синхронизация с анимацией)")]
    public float dragonIntroCutsceneDuration = 3f; 
    public float transitionCutsceneDuration = 4f;  
    public float interactionDistance = 3f;
    bool isWaitingForInteraction = false;
    public GameObject visualInteract;
    public TMP_Text hints;
    public Animator robot;
    public ParticleSystem fog;
    public ParticleSystem snow;
    public StarterAssets.StarterAssetsInputs assetsInputs;

    public Material swordMat;
    [SerializeField] private AnimationCurve movementCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public Rigidbody[] dragonParts;
    public Collider colliderDragon;
    
    public Slider sliderVolume;
    public AudioSource[] audioSources;

    void Awake()
    {
        // A second instance destroys its whole GameObject and returns, so it never hides the roots
        // that the first instance manages.
        if (Instance == null) Instance = this; 
        else { Destroy(gameObject); return; }

        // Both minigames and the item start hidden, and later steps of the sequence switch them
        // on.
        if (dragonMinigameRoot != null) dragonMinigameRoot.SetActive(false);
        if (snowballMinigameRoot != null) snowballMinigameRoot.SetActive(false);
        if (interactableObject != null) interactableObject.SetActive(false);
    }

    void Start()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        // Sets the dim sword emission for the start of a run; OnDragonDefeated later raises it to
        // an HDR value well above 1 so the sword glows.
        swordMat.SetColor("_EmissionColor", new Color(0f, 0.7309688f, 0.7490194f));
    }

    void Update()
    {
        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            // Escape loads build index 1 at any stage of the sequence.
            SceneManager.LoadScene(1);
        }
        if (isWaitingForInteraction && interactableObject != null && playerTransform != null)
        {
            float dist = Vector3.Distance(playerTransform.position, interactableObject.transform.position);
            
            // Pressing E counts only within interactionDistance of the item, and only while
            // isWaitingForInteraction is set, which OnDragonDefeated sets.
            if (dist <= interactionDistance)
            {
                if (Keyboard.current.eKey.wasPressedThisFrame)
                {
                    // Clearing the flag first means a second E press cannot start the snowball
                    // routine again.
                    isWaitingForInteraction = false;
                    interactableObject.SetActive(false);
                    visualInteract.SetActive(false);
                    StartCoroutine(SnowballGameRoutine());
                }
            }
        }
    }

    public void StartSequence()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        assetsInputs.cursorLocked = true;
        // Turning off looping lets the fog and snow particle systems finish their current cycle
        // and then stop emitting.
        fog.loop = false;
        snow.loop = false;
        robot.SetTrigger("Start");
        Debug.Log("Запуск сценария мини-игр!");
        StartCoroutine(DragonGameRoutine()); 
    }

    IEnumerator DragonGameRoutine()
    {
        hints.text = "Победите драокна";
        Vector3 startPos = playerTransform.position;
        // Keeps the player's x and z and moves them to height 0.
        Vector3 targetPos = new Vector3(startPos.x, 0f, startPos.z);
        
        float elapsed = 0;
        float duration = 0.5f;

        while (elapsed < duration)
        {
            float t = elapsed / duration;
            float easeT = movementCurve.Evaluate(t);
            // The curve maps linear progress to an ease-in-out, so over 0.5 s the player slows
            // near both ends of the move.
            playerTransform.position = Vector3.Lerp(startPos, targetPos, easeT);
            
            elapsed += Time.deltaTime;
            Debug.Log("Move");
            yield return null;
        }
        
        // The last frame of the loop can stop short of t = 1, so the final position is set
        // exactly.
        playerTransform.position = targetPos;
        Debug.Log($"Синхронизация анимации драконьей катсцены...");
        // The wait is sized to match the dragon intro animation, and the dragon and its tool only
        // activate afterwards.
        yield return new WaitForSeconds(dragonIntroCutsceneDuration);

        hints.text = "Выкачайте энергию из уязвимых сегментов";
        Debug.Log("Катсцена кончена: Дракон активен!");
        
        if (dragonMinigameRoot != null) dragonMinigameRoot.SetActive(true);
        if (dragonMiniGameTool != null) dragonMiniGameTool.enabled = true;
    }

    public void OnDragonDefeated()
    {
        Debug.Log("Миссия лучевая сестра закончена: Дракон уничтожен!");
        if (dragonMiniGameTool != null) dragonMiniGameTool.enabled = false;

        // Without an interactableObject, the sequence stops here and never reaches the snowball
        // stage.
        if (interactableObject != null)
        {
            interactableObject.SetActive(true);
            swordMat.SetColor("_EmissionColor",  new Color(0f, 11.6955f, 11.98431f));
            isWaitingForInteraction = true;
            Debug.Log("Предмет активен. Подойдите и нажмите E.");
            hints.text = "Унаследуйте оружие прошлого (кнопка E рядом с объектом)";
        }
    }

    IEnumerator SnowballGameRoutine()
    {
        // The catching tool is enabled at once, but the snowball minigame root only appears after
        // the transition wait.
        if (snowballMiniGameTool != null) snowballMiniGameTool.enabled = true;
        hints.text = "Отправляйте шары обратно в дракона (ЛКМ для захвата)";
        Debug.Log("Синхронизация анимации снежков...");
        yield return new WaitForSeconds(transitionCutsceneDuration);

        Debug.Log("Катсцена кончена: Снежки!");
        if (snowballMinigameRoot != null) snowballMinigameRoot.SetActive(true);
    }

    public void OnSnowballsDefeated()
    {
        Debug.Log("Миссия лучевая сестра закончена: Снежки пойманы!");
        FinalizeMinigames();
        // Disabling the shared collider and clearing isKinematic hands the dragon's parts to the
        // physics engine, so they fall apart under gravity.
        colliderDragon.enabled = false;
        foreach (Rigidbody r in dragonParts)
        {
            r.isKinematic = false;
        }
    }
    
    private void FinalizeMinigames()
    {
        Debug.Log("Все мини-игры завершены. Переходим далее по сценарию.");
    }

    public void ExitGame()
    {
        Application.Quit();
    }

    public void VolumeChange()
    {
        // The slider value is copied to every listed source; AudioSource.volume uses a 0 to 1
        // range.
        foreach (AudioSource audioSource in audioSources)
        {
            audioSource.volume = sliderVolume.value;
        }
        
    }
}
