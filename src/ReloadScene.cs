/*
 * Watches the shared HP and replays this object's Animation when it reaches zero. Reload loads the
 * scene at build index 1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ReloadScene : MonoBehaviour
{
    void Update()
    {
        if (DragonProjectile.HP <= 0)
        {
            // Resetting HP to 30 makes the check false on the next frame, so the animation starts
            // once per drop to zero.
            DragonProjectile.HP = 30;
            GetComponent<Animation>().Play();
        }
    }
    public void Reload()
    {
        SceneManager.LoadScene(1);
    }
}
