/*
 * Types text into a UI Text one character at a time. Populate stores the full string, and Update
 * reveals one more character every speed frames, skipping over rich-text tags. A click shows the
 * whole text at once.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextAnimation : MonoBehaviour, IPointerClickHandler
{
    public Text textComponent;
    public int speed = 3;

    private string finalText;
    private int counter = 0;
    private bool isRunning = false;

    void Awake()
    {
        if (textComponent == null)
        {
            textComponent = GetComponent<Text>();
        }
    }

    void Update()
    {
        // Example: speed 3 reveals one character on every third frame.
        if (isRunning && Time.frameCount % speed == 0 && counter < finalText.Length)
        {
            if (textComponent.supportRichText)
            {
                // On a '<', counter jumps to the '>' that ends the next closing tag. Example: in
                // "a<b>bold</b>c" at counter 1 it jumps to 11, then to 12, showing "a<b>bold</b>"
                // whole.
                if (finalText.Substring(counter, 1) == "<")
                {
                    int close = finalText.IndexOf("</", counter);
                    if (close >= 0) close = finalText.IndexOf(">", close);
                    if (close >= 0) counter = close;
                }
            }
            counter++;
            textComponent.text = finalText.Substring(0, counter);
            if (textComponent.text.Length == finalText.Length)
            {
                isRunning = false;
            }
        }
    }

    /// <summary>
    /// With an empty target the length check in Update stays false, so nothing more is typed and
    /// the Text keeps what it showed.
    /// </summary>
    public void Stop()
    {
        finalText = string.Empty;
        counter = 0;
        isRunning = true;
    }

    public void Populate(string text, int fontSize)
    {
        textComponent.fontSize = fontSize;
        Populate(text);
    }

    public void Populate(string text)
    {
        if (textComponent == null)
        {
            textComponent = GetComponent<Text>();
        }
        finalText = text;
        counter = 0;
        isRunning = true;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        isRunning = false;
        textComponent.text = finalText;
    }
}
