using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A resource number over the map, with or without its icon, that rises and fades out over
/// duration seconds and then destroys itself.
/// </summary>
public class FadeOutResources : MonoBehaviour
{
    public Text text;
    public Image image;
    public float duration = 1.5f;
    public float speed = 1f;

    public void PopulateTextImage(string value, string icon)
    {
        image.gameObject.SetActive(true);
        image.sprite = StaticData.getIcon(icon);
        image.CrossFadeAlpha(0f, duration, false);
        Show(value);
    }

    public void PopulateTextOnly(string value)
    {
        image.gameObject.SetActive(false);
        Show(value);
    }

    void Show(string value)
    {
        text.text = value;
        text.CrossFadeAlpha(0f, duration, false);
        Destroy(gameObject, duration);
    }

    void Update()
    {
        transform.Translate(0, speed * Time.deltaTime, 0);
    }
}
