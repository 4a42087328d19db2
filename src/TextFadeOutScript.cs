/*
 * Shows a short text that rises and fades out. ShowText sets the text, starts a fade to zero alpha
 * over timer seconds, reparents the object and destroys it after the same timer; FixedUpdate moves
 * it up by speed on each physics step.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextFadeOutScript : MonoBehaviour
{
    public Text textComponent;
    public RectTransform rectTransform;
    public bool isMoving = false;
    public float timer;
    public float speed;

    void Awake()
    {
        if (textComponent == null)
        {
            textComponent = GetComponent<Text>();
        }
    }

    public void ShowText(string text, float timer = 2, float speed = 0.2f, Transform parent = null, float startPosition = 0)
    {
        this.timer = timer;
        this.speed = speed;
        textComponent.text = text;
        textComponent.CrossFadeAlpha(0f, timer, true);
        transform.SetParent(parent);
        // The offsets and size are cleared after reparenting, so the rect sits exactly on its
        // anchors inside the new parent.
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.sizeDelta = Vector2.zero;

        // A startPosition of 0 keeps the current height; any other value sets the world y.
        if (startPosition != 0)
        {
            rectTransform.position = new Vector3(rectTransform.position.x, startPosition, 0);
        }
        Destroy(gameObject, timer);
        isMoving = true;
    }

    void FixedUpdate()
    {
        if (isMoving)
        {
            // The distance is per fixed step, so the rise rate follows the fixed timestep: 0.2 at
            // 50 steps per second moves 10 units per second.
            transform.Translate(0, speed, 0);
        }
    }
}
