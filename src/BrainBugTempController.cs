/*
 * Plays a boss intro. Awake stops the legacy animation and hides the listed objects until WakeUp.
 * LateUpdate copies the emerge, walk and jump flags into Animator bools, writing each one only
 * when it changes.
 */
using UnityEngine;

public class BrainBugTempController : MonoBehaviour
{
    public GameObject[] stuffToActivate;
    public Animation anim;
    public Animator animator;
    bool _emerge;
    bool _walk;
    bool _jump;
    public bool emerge;
    public bool walk;
    public bool jump;

    public Transform offset;

    void Awake()
    {
        anim.Stop();
        foreach (GameObject go in stuffToActivate)
        {
            go.SetActive(false);
        }
    }

    void WakeUp()
    {
        anim.Play();
        foreach (GameObject go in stuffToActivate)
        {
            go.SetActive(true);
        }
    }

    void Jump()
    {
        jump = true;
    }

    void Deactivate()
    {
        gameObject.SetActive(false);
    }

    void LateUpdate()
    {
        if (_emerge != emerge)
        {
            animator.SetBool("emerge", emerge);
            _emerge = emerge;
        }

        if (_walk != walk)
        {
            animator.SetBool("walk", walk);
            _walk = walk;
        }

        if (_jump != jump)
        {
            animator.SetBool("jump", jump);
            _jump = jump;
        }

        // Jump acts as a pulse: the Animator sees true for one LateUpdate, and the next one writes
        // false.
        if (jump)
        {
            jump = false;
        }
    }
}
