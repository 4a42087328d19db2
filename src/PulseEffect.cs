using UnityEngine;

/// <summary>
/// While enabled, waits startTimeOut seconds, then pulses its transform's scale up by amount and
/// back, once every period seconds. Disabling puts the scale back.
/// </summary>
public class PulseEffect : MonoBehaviour
{
    public float startTimeOut = 0f;
    public float amount = 0.1f;
    public float period = 1f;

    private Vector3 baseScale;
    private float elapsed;

    void OnEnable()
    {
        baseScale = transform.localScale;
        elapsed = 0f;
    }

    void OnDisable()
    {
        transform.localScale = baseScale;
    }

    void Update()
    {
        elapsed += Time.unscaledDeltaTime;

        if (elapsed < startTimeOut)
        {
            return;
        }

        float phase = (elapsed - startTimeOut) / period;
        transform.localScale = baseScale * (1f + amount * (1f - Mathf.Cos(phase * Mathf.PI * 2f)) * 0.5f);
    }
}
