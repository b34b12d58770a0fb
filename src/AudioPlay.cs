/*
 * Exposes one public method that plays the assigned fall AudioSource clip.
 */
using UnityEngine;

public class AudioPlay : MonoBehaviour
{
    public AudioSource fallSound;

    void Start()
    {
        
    }
    void Update()
    {
        
    }

    public void PlayFallSound()
    {
        fallSound.Play();
    }
}
