using UnityEngine;

/// <summary>
/// Shrinks its transform to zero over duration seconds, then deactivates the object. Setting
/// isRunning false stops it where it is.
/// </summary>
public class ScaleOutScript : MonoBehaviour
{
    public float duration = 0.2f;

    [HideInInspector]
    public bool isRunning;

    private Vector3 startScale;
    private float elapsed;

    public void StartScaleOut()
    {
        startScale = transform.localScale;
        elapsed = 0f;
        isRunning = true;
    }

    void Update()
    {
        if (!isRunning)
        {
            return;
        }

        elapsed += Time.unscaledDeltaTime;
        transform.localScale = Vector3.Lerp(startScale, Vector3.zero, elapsed / duration);

        if (elapsed >= duration)
        {
            transform.localScale = Vector3.zero;
            isRunning = false;
            gameObject.SetActive(false);
        }
    }
}
