/*
 * Drives a hold-to-skip prompt. While the bound action is held, the prompt shows and a fill bar
 * rises until it is full, which loads scene index 1. On release the fill drains, and three seconds
 * later the prompt hides if the fill has nearly emptied. The hold flag makes each release start
 * only one hide check.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ChangeCutScene : MonoBehaviour
{
    public Animator ButtonAnimator;
    public Image Filler;
    public InputActionReference spaceAction;
    public bool hold;

    void OnEnable()
    {
        if (spaceAction != null && spaceAction.action != null)
        {
            spaceAction.action.Enable();
            // Enabling also schedules a hide check, so an untouched prompt disappears three
            // seconds after the object becomes active.
            StartCoroutine(HidePromptCoroutine());
        }
        
    }

    void OnDisable()
    {
        if (spaceAction != null && spaceAction.action != null)
        {
            spaceAction.action.Disable();
        }
    }
    void FixedUpdate()
    {
        if (spaceAction != null && spaceAction.action.IsPressed())
        {
            ButtonAnimator.gameObject.SetActive(true);
            ButtonAnimator.SetTrigger("App");
            // In FixedUpdate, Time.deltaTime returns the fixed step, so at the default 0.02 s
            // about one second of holding fills the bar. Image.fillAmount is clamped to 0..1,
            // which lets the exact comparison with 1 succeed.
            Filler.fillAmount += Time.deltaTime;
            if (Filler.fillAmount == 1) {SceneManager.LoadScene(1);}
            Debug.Log("Pressing");
            hold = true;
        }
        else
        {
            Filler.fillAmount -= Time.deltaTime;
            if (hold is true)
            {
                hold = false;
                StartCoroutine(HidePromptCoroutine());   
            }
        }
    }

    IEnumerator HidePromptCoroutine()
    {
        Debug.Log("inCoroutine");
        yield return new WaitForSeconds(3);
        // Draining takes at most one second from full, so after three seconds the fill is only
        // above 0.05 if the key was pressed again.
        if (Filler.fillAmount <= 0.05f)
        {
            ButtonAnimator.SetTrigger("Dis");
            ButtonAnimator.gameObject.SetActive(false);
        }
    }
}
