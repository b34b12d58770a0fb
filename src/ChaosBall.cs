/*
 * Keeps a ball flying at a steady speed with no gravity, lossless bounces and no friction. Awake
 * fits the collider with a physics material, Start launches the ball in a random direction, and
 * FixedUpdate rescales the velocity every step so that contacts change only its direction. A speed
 * pushed above the stored normal speed decays back toward it.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody), typeof(Collider))]
public class ChaosBall : MonoBehaviour
{
    [Header("Movement Settings")]
    [SerializeField] [Tooltip("Constant flight speed")]  public float speed = 10f;
    [SerializeField] [Tooltip("Minimum random start speed")] private float minStartSpeed = 8f;
    [SerializeField] [Tooltip("Maximum random start speed")] private float maxStartSpeed = 12f;

    [Header("Physics Properties")]
    [SerializeField] [Tooltip("Bounciness on collisions (1 = perfectly elastic)")] private float bounciness = 1f;
    [SerializeField] [Tooltip("Friction (0 = no speed loss)")] private float friction = 0f;
    public float speedNormal { get; private set; } // Сохраненная скорость полета
    private Rigidbody rb;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();

        // Bounciness 1 combined by Maximum and friction 0 combined by Minimum win against any
        // surface, so contacts neither damp nor slow the ball.
        PhysicsMaterial physMat = new PhysicsMaterial
        {
            bounciness = bounciness,
            bounceCombine = PhysicsMaterialCombine.Maximum,
            dynamicFriction = friction,
            staticFriction = friction,
            frictionCombine = PhysicsMaterialCombine.Minimum
        };

        Collider col = GetComponent<Collider>();
        col.material = physMat;
    }

    void Start()
    {
        // speedNormal keeps the Inspector value before speed is re-rolled below. With the default
        // 10, the target stays 10 while the start speed lands between 8 and 12.
        speedNormal = speed;
        rb.useGravity = false;
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        Vector3 randomDirection = Random.onUnitSphere;

        speed = Random.Range(minStartSpeed, maxStartSpeed);
        
        rb.linearVelocity = randomDirection * speed;
    }

    // Берет скорость и всегда ее выравнивает 
    void FixedUpdate()
    {
        if (rb == null) return;
        
        if (speed > speedNormal)
        {
            // Closes 1% of the gap to speedNormal per physics step: with speedNormal 10 and speed
            // 30, speed becomes 29.8. Speeds at or below speedNormal are kept as they are.
            speed = Mathf.Lerp(speedNormal, speed, 0.99f);
        }
        
        // A zero velocity normalizes to zero, so a stopped ball stays stopped.
        rb.linearVelocity = rb.linearVelocity.normalized * speed;
    }
}
