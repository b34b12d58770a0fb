/*
 * Lets the player grab one snowball at a time and throw it. Each left-click frame fires the Stab
 * trigger, then picks up the first SnowBall-tagged collider inside a cone in front of the player
 * or, if a ball is held, throws it. A held ball loses its collider, physics and ChaosBall
 * behaviour and rides on ballParent. Throwing restores them and launches the ball along the camera
 * forward at three times its current speed. ChaosBall then decays that extra speed, and while it
 * lasts SnowBallCatcher counts the ball on impact.
 */
using Cinemachine;
using StarterAssets;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Collider))] // Чтобы не забывать коллайдер на игроке
public class SnowBallPicker : MonoBehaviour
{
    [Header("Cone Settings")]
    [Tooltip("Cone range")]
    public float pickUpRadius = 5f;
    [Tooltip("Cone angle in degrees")]
    [Range(0, 360)]
    public float pickUpAngle = 90f;
    [Tooltip("Offset of cone origin relative to player")]
    public Vector3 offset = new Vector3(0, 1, 0.5f);

    [Header("References")]
    [Tooltip("Visual cone object (optional)")]
    public GameObject visualCone;

    [Header("Pickup Settings")]
    [Tooltip("Position where the ball is held (relative to player)")]
    public Vector3 holdOffset = new Vector3(0, 0.5f, 1.5f);

    private Transform cameraTransform;
    private GameObject heldBall;
    private Rigidbody heldBallRigidbody;
    private Collider heldBallCollider;
    private ChaosBall heldBallScript;
    private bool isPicking = false;

    private ThirdPersonController tpc;

    public Animator animatorP;
    public Transform ballParent;

    void Start()
    {
        // Layer 2 is set to full weight once here and is never changed again in this class.
        animatorP.SetLayerWeight(2, 1f);
        tpc = GetComponent<ThirdPersonController>();
        if (visualCone != null)
            visualCone.SetActive(true);

        if (Camera.main != null)
            cameraTransform = Camera.main.transform;
    }

    void Update()
    {
        bool isLeftClickPressed = false;
        if (Mouse.current != null)
        {
            // wasPressedThisFrame makes each click act once, so a single press either picks up or
            // throws, never both.
            isLeftClickPressed = Mouse.current.leftButton.wasPressedThisFrame;
        }
        if (isLeftClickPressed == true)
        {
            animatorP.SetTrigger("Stab");
            // Whether to pick or throw depends only on heldBall being set.
            if (heldBall == null)
            {
                TryPickBall();
            }
            else
            {
                ThrowBall();
            }
        }
        else
        {
            // Runs on every frame without a click, so aiming stays on and the ball is pinned to
            // holdOffset while it is held.
            if (heldBall != null)
            {
                UpdateHeldBallPosition();
            }
        }
    }

    void TryPickBall()
    {
        Vector3 originPos = transform.position + transform.TransformDirection(offset);
        Vector3 viewDir = cameraTransform != null ? cameraTransform.forward : transform.forward;
        Collider[] colliders = Physics.OverlapSphere(originPos, pickUpRadius);
        foreach (Collider col in colliders)
        {
            if (col.CompareTag("SnowBall"))
            {
                Vector3 dirToBall = (col.transform.position - originPos).normalized;
                // Uses the same half-angle test as the cone attack. The break keeps only the first
                // match in OverlapSphere order, not the closest one.
                if (Vector3.Angle(viewDir, dirToBall) < pickUpAngle / 2f)
                {
                    PickUpBall(col.gameObject);
                    break;
                }
            }
        }
    }

    void PickUpBall(GameObject ball)
    {
        heldBall = ball;
        heldBallRigidbody = ball.GetComponent<Rigidbody>();
        heldBallCollider = ball.GetComponent<Collider>();
        heldBallScript = ball.GetComponent<ChaosBall>();

        // Выключаем физику и полет
        heldBallCollider.enabled = false;
        if (heldBallRigidbody != null)
            heldBallRigidbody.isKinematic = true;
        // Disabling ChaosBall stops its FixedUpdate from rewriting the velocity while the ball is
        // carried.
        if (heldBallScript != null)
            heldBallScript.enabled = false;

        // Привязываем к руке
        ball.transform.SetParent(ballParent);
        // holdOffset is local to ballParent here, so the ball follows that transform's movement
        // and rotation.
        ball.transform.localPosition = holdOffset;
        ball.transform.localRotation = Quaternion.identity;
    }

    void UpdateHeldBallPosition()
    {
        if (heldBall != null)
        {
            tpc.isAiming = true;
            heldBall.transform.localPosition = holdOffset;
        }
    }

    void ThrowBall()
    {
        // Guards direct calls; Update only calls this with a ball in hand.
        if (heldBall == null) return;
        tpc.isAiming = false;
        // Отпускаем
        heldBallCollider.enabled = true;
        heldBall.transform.SetParent(null);

        if (heldBallRigidbody != null)
            heldBallRigidbody.isKinematic = false;

        if (heldBallScript != null)
        {
            heldBallScript.enabled = true;

            // Вычисляем направление (как у конуса)
            Vector3 throwDir = cameraTransform != null ? cameraTransform.forward : transform.forward;

            // Применяем силу
            heldBallScript.speed *= 3;
            // Speed compounds across throws: a ball at 10 leaves at 30, and thrown again before
            // decaying it would leave at 90. A ball without ChaosBall is released with no launch
            // velocity.
            heldBallRigidbody.linearVelocity = throwDir * heldBallScript.speed;
        }

        heldBall = null;
        heldBallRigidbody = null;
        heldBallScript = null;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Vector3 originPos = transform.position + transform.TransformDirection(offset);

        // Сфера подхвата
        Gizmos.DrawWireSphere(originPos, 0.1f);
        Gizmos.DrawWireSphere(originPos, pickUpRadius);

        // Конус подхвата
        Vector3 viewDir = Camera.main != null ? Camera.main.transform.forward : transform.forward;
        Vector3 leftLimit = Quaternion.Euler(0, -pickUpAngle / 2f, 0) * viewDir;
        Vector3 rightLimit = Quaternion.Euler(0, pickUpAngle / 2f, 0) * viewDir;

        Gizmos.DrawRay(originPos, leftLimit * pickUpRadius);
        Gizmos.DrawRay(originPos, rightLimit * pickUpRadius);

        // Место удержания
        Gizmos.color = Color.green;
        // Drawn at holdOffset from the player's own transform, not from ballParent.
        Gizmos.DrawSphere(transform.position + transform.TransformDirection(holdOffset), 2f);

    }
}
