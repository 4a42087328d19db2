/*
 * When an animation finishes, swaps one object for another and disables the animator so it stops
 * running.
 */
using UnityEngine;

public class SectionRewardAnimationEnd : MonoBehaviour
{
    public Animator animator;
    public GameObject objectToHide;
    public GameObject objectToShow;



    public void OnAnimationFinish()
    {
        objectToHide.SetActive(false);
        objectToShow.SetActive(true);
        animator.enabled = false;
    }

}
