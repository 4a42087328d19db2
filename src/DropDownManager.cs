/*
 * Plays a drop-down's open and close sequence. Toggle chooses show or hide from whether the
 * scale-in background is active, and a coroutine waits until the end of the frame before setting
 * the play flags and starting the background scale. Update then triggers animatedObjects one at a
 * time every finalTimeStep, forward on show and backward on hide. After the last reverse step, a
 * coroutine waits for the first object's animatedFactor to reach zero and then deactivates the
 * content container. index carries over between plays, so each play starts from the end where the
 * previous one stopped.
 */
using UnityEngine;
using System.Collections;

public class DropDownManager : MonoBehaviour
{
    public ScaleInScript backgroundScaleIn;
    public ScaleOutScript backgroundScaleOut;
    public GameObject contentContainer;
    public AnimateAlphaScript[] animatedObjects;
    public float timeStepBetweenObjects;

    private Coroutine coroutine;

    private float finalTimeStep;

    private int index;
    private float currentStepProgress;
    private bool isPlaying;
    private bool playForward;
    private bool playReverse;

    private void Start()
    {
        index = 0;
        currentStepProgress = 0f;
    }

    public void Toggle()
    {
        // deltaTime is also scaled, so the real spacing stays fixed: a 0.1 step at timeScale 2
        // becomes 0.2 scaled seconds, which is still 0.1 real seconds.
        finalTimeStep = timeStepBetweenObjects * Time.timeScale;
        if (!backgroundScaleIn.gameObject.activeSelf)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

	private void Show()
    {
        if (coroutine != null)
        {
            // Stopping the previous coroutine also cancels a pending DisableContentContainer, so
            // showing right after a hide keeps the container active.
            StopCoroutine(coroutine);
        }
        coroutine = StartCoroutine(AnimateShow());
    }

    private IEnumerator AnimateShow()
    {
        yield return new WaitForEndOfFrame();
        currentStepProgress = 0f;
        isPlaying = true;
        playForward = true;
        playReverse = false;
        contentContainer.SetActive(true);
        backgroundScaleIn.StartScaleIn();
    }

    private void Hide()
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }
        coroutine = StartCoroutine(AnimateHide());
    }

    private IEnumerator AnimateHide()
    {
        yield return new WaitForEndOfFrame();
        currentStepProgress = 0f;
        isPlaying = true;
        playReverse = true;
        playForward = false;
        backgroundScaleOut.StartScaleOut();
    }

    private void Update()
    {
        if (isPlaying)
        {
            if (playForward)
            {
                currentStepProgress += Time.deltaTime;
                // At most one object starts per frame, however long the frame.
                if (currentStepProgress >= finalTimeStep)
                {
                    currentStepProgress = 0f;
                    animatedObjects[index].PlayForward();
                    ++index;
                }

                if (index == animatedObjects.Length)
                {
                    // index is left on the last object so a following hide reverses from there.
                    index = animatedObjects.Length - 1;
                    playForward = false;
                    isPlaying = false;
                }
            }        
            else if (playReverse)
            {
                currentStepProgress += Time.deltaTime;
                if (currentStepProgress >= finalTimeStep)
                {
                    currentStepProgress = 0f;
                    animatedObjects[index].PlayReverse();
                    --index;
                }

                // Below zero means object 0 has just been reversed.
                if (index < 0)
                {
                    index = 0;
                    isPlaying = false;
                    playReverse = false;
                    coroutine = StartCoroutine(DisableContentContainer());
                }
            }
        }
    }

    private IEnumerator DisableContentContainer()
    {
        while (animatedObjects[0].animatedFactor > 0f)
        {
            yield return new WaitForEndOfFrame();
        }
        contentContainer.SetActive(false);
    }
}
