using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pulses the alpha of the Image beside it between minAlpha and full, once every period seconds;
/// forceStop stops it and leaves the image fully opaque.
/// </summary>
[RequireComponent(typeof(Image))]
public class GlowingImage : MonoBehaviour
{
    public float minAlpha = 0.2f;
    public float period = 1.5f;

    private Image image;
    private float elapsed;
    private bool isStopped;

    void Awake()
    {
        image = GetComponent<Image>();
    }

    void Update()
    {
        if (isStopped)
        {
            return;
        }

        elapsed += Time.unscaledDeltaTime;
        SetAlpha(Mathf.Lerp(1f, minAlpha, (1f - Mathf.Cos(elapsed / period * Mathf.PI * 2f)) * 0.5f));
    }

    public void forceStop()
    {
        isStopped = true;
        SetAlpha(1f);
    }

    void SetAlpha(float alpha)
    {
        Color color = image.color;
        color.a = alpha;
        image.color = color;
    }
}
