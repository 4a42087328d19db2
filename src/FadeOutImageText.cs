using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An amount with its icon and a message that rise and fade to nothing over timer seconds, ignoring
/// time scale, after which the object destroys itself. It is placed on the main canvas, as
/// TextFadeOutScript's text is: the parent given (the header) is off while a window is open.
/// </summary>
public class FadeOutImageText : MonoBehaviour
{
    public Text amountText;
    public Image iconImage;
    public Text messageText;
    public bool isMoving = false;
    public float speed;

    public void ShowText(string amount, Sprite icon, string text, float timer, float speed, Transform parent, float startPosition)
    {
        this.speed = speed;
        amountText.text = amount;
        iconImage.sprite = icon;
        messageText.text = text;
        amountText.CrossFadeAlpha(0f, timer, true);
        iconImage.CrossFadeAlpha(0f, timer, true);
        messageText.CrossFadeAlpha(0f, timer, true);
        transform.SetParent(GuiManager.gui.mainCanvas.transform, false);

        // A start position of 0 keeps the current world y.
        if (startPosition != 0)
        {
            transform.position = new Vector3(transform.position.x, startPosition, 0);
        }
        Destroy(gameObject, timer);
        isMoving = true;
    }

    void FixedUpdate()
    {
        if (isMoving)
        {
            transform.Translate(0, speed, 0);
        }
    }
}
