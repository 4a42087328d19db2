using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Rolls the Text beside it from the number it shows to a new one over the given seconds, written
/// as prefix + formatted number + suffix, and ends exactly on the new number.
/// </summary>
[RequireComponent(typeof(Text))]
public class RollingNumberEffect : MonoBehaviour
{
    private Text text;
    private float currentNumber;
    private float startNumber;
    private float endNumber;
    private float duration;
    private float elapsed;
    private bool isRolling;
    private string prefix = string.Empty;
    private string suffix = string.Empty;

    void Awake()
    {
        text = GetComponent<Text>();
    }

    public void UpdateNumber(float number, float duration, string prefix = "", string suffix = "")
    {
        startNumber = currentNumber;
        endNumber = number;
        this.duration = duration;
        this.prefix = prefix;
        this.suffix = suffix;
        elapsed = 0f;
        isRolling = true;
    }

    public float GetCurrentNumber()
    {
        return currentNumber;
    }

    /// <summary>
    /// Stops rolling and goes back to zero, so the next UpdateNumber rolls up from 0.
    /// </summary>
    public void Reset()
    {
        isRolling = false;
        currentNumber = 0f;
        ShowNumber();
    }

    void Update()
    {
        if (!isRolling)
        {
            return;
        }

        elapsed += Time.unscaledDeltaTime;

        if (elapsed >= duration)
        {
            currentNumber = endNumber;
            isRolling = false;
        }
        else
        {
            currentNumber = Mathf.Lerp(startNumber, endNumber, elapsed / duration);
        }

        ShowNumber();
    }

    void ShowNumber()
    {
        text.text = prefix + StaticData.NumberFormat(Mathf.RoundToInt(currentNumber)) + suffix;
    }
}
