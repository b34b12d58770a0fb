/*
 * Moves one homing projectile through three phases. It first drifts from its spawn point to a
 * random point on a sphere over a fixed duration. It then flies at constant speed to a fixed
 * offset around the player, and within 0.5 units of that point it homes straight in. Getting
 * within 0.3 units of the player counts as a hit, which spawns a splash effect, lowers the shared
 * HP and destroys the projectile.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class DragonProjectile : MonoBehaviour
{
    /// <summary>
    /// Static, so every projectile lowers the same counter, and the value persists across scene
    /// loads for as long as the app runs.
    /// </summary>
    public static int HP = 30;
    private enum ProjectileState { Spreading, AttackingWithOffset, TrackingDirectly }
    
    /// <summary>
    /// Defaults to Spreading, the first enum value, so Initialize does not need to set it.
    /// </summary>
    private ProjectileState currentState;
    private Transform playerTransform;
    
    private Vector3 initialSpawnPosition;
    private Vector3 targetSpreadPosition;
    private Vector3 currentOffset;
    
    private float speed;
    private float initialSpreadDuration;
    private float elapsedSpreadTime;
    private float switchDistance = 0.5f; 
    [FormerlySerializedAs("VFXSplaash")] public GameObject VFXSplash;

    public void Initialize(Transform target, float spreadRadius, float spreadDuration, float projectileSpeed, float playerOffsetRadius)
    {
        playerTransform = target;
        initialSpreadDuration = spreadDuration;
        speed = projectileSpeed;
        
        initialSpawnPosition = transform.position;
        // onUnitSphere puts the spread point exactly spreadRadius away in a random direction.
        targetSpreadPosition = initialSpawnPosition + Random.onUnitSphere * spreadRadius;
        
        currentOffset = Random.insideUnitSphere * playerOffsetRadius;
        // Lifting the offset to at least 0.5 units on y makes projectiles approach from level or
        // above rather than from below the player.
        currentOffset.y = Mathf.Max(currentOffset.y, 0.5f);
    }

    void Update()
    {
        // A projectile that was never initialized, or whose player is gone, removes itself on its
        // next frame.
        if (playerTransform == null)
        {
            Destroy(gameObject);
            return;
        }

        switch (currentState)
        {
            case ProjectileState.Spreading:
                elapsedSpreadTime += Time.deltaTime;
                // Vector3.Lerp clamps t to 1, so the frame that passes the duration lands exactly
                // on the spread point before the state changes.
                transform.position = Vector3.Lerp(initialSpawnPosition, targetSpreadPosition, elapsedSpreadTime / initialSpreadDuration);
                RotateTo(targetSpreadPosition);

                if (elapsedSpreadTime >= initialSpreadDuration)
                {
                    currentState = ProjectileState.AttackingWithOffset;
                }
                break;

            case ProjectileState.AttackingWithOffset:
                // The offset is fixed, so this aim point moves along with the player.
                Vector3 offsetTarget = playerTransform.position + currentOffset;
                MoveTo(offsetTarget);

                if (Vector3.Distance(transform.position, offsetTarget) < switchDistance)
                {
                    currentState = ProjectileState.TrackingDirectly;
                }
                break;

            case ProjectileState.TrackingDirectly:
                MoveTo(playerTransform.position);

                if (Vector3.Distance(transform.position, playerTransform.position) < 0.3f)
                {
                    OnHit();
                }
                break;
        }
    }

    void MoveTo(Vector3 target)
    {
        // MoveTowards never overshoots, so the projectile can settle within the 0.5 and 0.3 switch
        // distances.
        transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
        RotateTo(target);
    }

    void RotateTo(Vector3 target)
    {
        Vector3 direction = (target - transform.position).normalized;
        if (direction != Vector3.zero)
        {
            // Turns 12 times deltaTime of the remaining angle per frame, which is about 20% at 60
            // fps.
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), 12f * Time.deltaTime);
        }
    }

    void OnHit()
    {
        Debug.Log("Shot");
        Instantiate(VFXSplash, transform.position, Quaternion.identity);
        HP -= 1;
        Debug.Log($"HP: {HP}");
        Destroy(gameObject);
    }
}
