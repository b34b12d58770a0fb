using UnityEngine;

public class PlayerFollow : MonoBehaviour
{
    public Transform player;
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Only the position is copied each frame. This object's rotation stays its own.
        transform.position = player.position;
    }
}
