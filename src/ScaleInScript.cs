using UnityEngine;

/// <summary>
/// Grows its transform from the scale it has to endScale over duration seconds. Setting isRunning
/// false stops it where it is.
/// </summary>
public class ScaleInScript : MonoBehaviour
{
    public Vector3 endScale = Vector3.one;
    public float duration = 0.2f;

    [HideInInspector]
    public bool isRunning;

    private Vector3 startScale;
    private float elapsed;

    public void StartScaleIn()
    {
        gameObject.SetActive(true);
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
        transform.localScale = Vector3.Lerp(startScale, endScale, elapsed / duration);

        if (elapsed >= duration)
        {
            transform.localScale = endScale;
            isRunning = false;
        }
    }
}
