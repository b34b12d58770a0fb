/*
 * Runs a held-mouse cone attack in front of the player. While the left button is held and the
 * dragon is not yet beaten, each frame blends the aiming animation layer in and shows the cone. It
 * also scans a sphere and keeps only colliders within half the cone angle of the view direction.
 * Tagged debris in the cone is destroyed and adds to the shared DragonProjectile.HP. Holding the
 * cone on the controller's current target fills a timer that empties the current HP slider, and
 * when the timer runs out the target is defeated. Beating the head ends the fight and notifies
 * MinigameManager.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ConeDestroyer : MonoBehaviour
{
    [Header("Настройки конуса (Physics)")]
    [Tooltip("Дальность действия конуса")]
    public float destroyRadius = 5f;
    [Tooltip("Угол конуса в градусах")]
    [Range(0, 360)]
    public float coneAngle = 90f;
    [Tooltip("Смещение центра конуса относительно игрока")]
    public Vector3 offset = new Vector3(0, 1, 0.5f);

    [Header("Визуализация")]
    [Tooltip("Объект-конус в иерархии игрока (моделька)")]
    public GameObject visualCone;

    [Header("Статистика")]
    public int destroyedCount = 0;

    [Header("Dragon Interaction")]
    public DragonFlightController dragonController;
    [Tooltip("Время удержания луча на сегменте для его уничтожения")]
    public float segmentWinTime = 2f;
    [Tooltip("Время удержания луча на голове для финальной победы")]
    public float headWinTime = 4f;
    /// <summary>
    /// Accumulates only on frames where the current target is inside the cone and is reset to 0
    /// only when a target is defeated. Time already spent carries over after the cone leaves the
    /// target.
    /// </summary>
    [SerializeField] private float timeOnTarget = 0f;
    private bool hasWon = false;

    private StarterAssets.ThirdPersonController tpc;
    private Transform cameraTransform;
    
    /// <summary>
    /// Indexed by currentSegment, which grows by one per defeated non-head target, so the array
    /// needs one entry per target the player will hold the cone on.
    /// </summary>
    public Slider[] hpSegments;
    private int currentSegment = 0;

    [Header("~~~~АНИМАЦИЯ~~~~~")]
    public Animator animatorP;
    public TMPro.TMP_Text hints;
    void Start()
    {
        if (visualCone != null)
            visualCone.SetActive(false);

        tpc = GetComponent<StarterAssets.ThirdPersonController>();

        if (Camera.main != null)
        {
            cameraTransform = Camera.main.transform;
        }
        else
        {
            Debug.LogWarning("Main Camera не найдена. Будет использован forward игрока.");
        }
    }

    void Update()
    {
        bool isLeftClickHeld = false;
        if (Mouse.current != null)
        {
            isLeftClickHeld = Mouse.current.leftButton.isPressed;
        }
        // Once hasWon is set, the else branch runs every frame, keeping aiming off and the layer
        // fading out.
        if (isLeftClickHeld == true && !hasWon)
        {
            tpc.isAiming = true;
            OnConeHold();
            // Moves layer 1 toward 0.7 at 5 units per second. From 0, it reaches 0.7 after about
            // 0.14 s; the else branch fades it back to 0 at the same rate.
            float currentWeight = animatorP.GetLayerWeight(1);
            animatorP.SetLayerWeight(1, Mathf.MoveTowards(currentWeight, 0.7f, Time.deltaTime * 5f));
        }
        else
        {
            tpc.isAiming = false;
            float currentWeight = animatorP.GetLayerWeight(1);
            animatorP.SetLayerWeight(1, Mathf.MoveTowards(currentWeight, 0f, Time.deltaTime * 5f));
            if (visualCone != null && visualCone.activeSelf == true)
            {
                visualCone.SetActive(false);
            }
        }
    }

    void OnConeHold()
    {
        // The camera forward drives the hit test, while the origin below follows the player's own
        // rotation, so aim tilts up and down with the camera.
        Vector3 viewDir = cameraTransform != null ? cameraTransform.forward : transform.forward;
        Vector3 rawOriginPos = transform.position + transform.TransformDirection(offset);


        if (visualCone != null)
        {
            visualCone.SetActive(true);
            visualCone.transform.position = rawOriginPos;
            
            visualCone.transform.rotation = cameraTransform != null ? Quaternion.LookRotation(cameraTransform.forward) : transform.rotation;
        }

        // The sphere finds candidates by distance only; the angle checks below cut that set down
        // to the cone.
        Collider[] hitColliders = Physics.OverlapSphere(rawOriginPos, destroyRadius);
        Transform currentTarget = dragonController != null ? dragonController.CurrentTarget : null;
        bool foundTarget = false;

        foreach (Collider col in hitColliders)
        {
            if (col.CompareTag("destroyable"))
            {
                Vector3 dirToTarget = (col.transform.position - rawOriginPos).normalized;
                // Half the full angle on each side: with coneAngle 90, anything within 45 degrees
                // of viewDir counts.
                if (Vector3.Angle(viewDir, dirToTarget) < coneAngle / 2f)
                {
                    Destroy(col.gameObject);
                    destroyedCount++;
                    // Raises the shared HP read by HP_controller and ReloadScene.
                    DragonProjectile.HP += 1;
                    Debug.Log($"Объект уничтожен! Счет: {destroyedCount}");
                }
            }
            else if (currentTarget != null && (col.transform == currentTarget || col.transform.IsChildOf(currentTarget)))
            {
                Vector3 dirToTarget = (col.transform.position - rawOriginPos).normalized;
                if (Vector3.Angle(viewDir, dirToTarget) < coneAngle / 2f)
                {
                    foundTarget = true;
                }
            }
        }

        // Nothing here runs without a current target, so timeOnTarget and the sliders change only
        // while the dragon controller offers one.
        if (hasWon == false && currentTarget != null)
        {
            if (foundTarget == true)
            {
                timeOnTarget += Time.deltaTime;
                // While the cone is on the target, HP is held at no less than 30, which
                // HP_controller shows as a full bar.
                if (DragonProjectile.HP < 30) DragonProjectile.HP = 30;
                float winTime = (currentTarget == dragonController.head) ? headWinTime : segmentWinTime;
                // Fills from 1 down to 0 as time is held: with segmentWinTime 2, after 0.5 s the
                // slider reads 0.75.
                hpSegments[currentSegment].value = (1f - (timeOnTarget / winTime));
                if (timeOnTarget >= winTime)
                {
                    // Taken before TargetDefeated is called, so it describes the target that was
                    // just held.
                    bool isHead = (currentTarget == dragonController.head);
                    timeOnTarget = 0f;
                    dragonController.TargetDefeated();

                    if (isHead)
                    {
                        hasWon = true;
                        Debug.Log("Win! Дракон побежден и улетает.");
                        if (visualCone != null)
                            visualCone.SetActive(false);
                        tpc.isAiming = false;
                        animatorP.SetLayerWeight(1, 0f);
                        if (MinigameManager.Instance != null)
                        {
                            MinigameManager.Instance.OnDragonDefeated();
                        }
                    }
                    else
                    {
                        currentSegment++;
                        Debug.Log("Сегмент уничтожен! Переход к следующему.");
                        // After three segments the hint switches to the head; every other defeat
                        // gives the generic changed-spot hint.
                        if(currentSegment == 3)
                        {
                            hints.text = "Уязвимое место - голова";

                        }
                        else
                        {
                            hints.text = "Уязвимое место изменилось";
                        }          
                    }
                }
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Vector3 originPos=transform.position + transform.TransformDirection(offset);
        // Позиция центра сферы
        Gizmos.DrawWireSphere(originPos, 0.1f);
        Gizmos.DrawWireSphere(originPos, destroyRadius);

        // Рисуем границы конуса (визуально)
        Vector3 viewDir = Camera.main != null ? Camera.main.transform.forward : transform.forward;
        // The edges are rotated about the world Y axis only, so the gizmo shows the cone's
        // horizontal spread and not its vertical one.
        Vector3 leftLimit = Quaternion.Euler(0, -coneAngle / 2f, 0) * viewDir;
        Vector3 rightLimit = Quaternion.Euler(0, coneAngle / 2f, 0) * viewDir;

        Gizmos.DrawRay(originPos, leftLimit * destroyRadius);
        Gizmos.DrawRay(originPos, rightLimit * destroyRadius);

    }
}
