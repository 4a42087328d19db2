/*
 * Replaces a Text's content with Translations.Translate(key) at Start; the key defaults to the
 * Text's text at that time.
 */
using UnityEngine;
using UnityEngine.UI;

public class TranslateText : MonoBehaviour
{
    public Text txtField;
    public string key;

    // Use this for initialization
    void Start()
    {
        if (txtField == null)
        {
            txtField = GetComponent<Text>();
        }
        // The key is captured once, so ReTranslate reuses the original key rather than translating
        // the translated text.
        if (key == null || key == string.Empty)
        {
            key = txtField.text;
        }
        txtField.text = Translations.Translate(key);
    }

    public void ReTranslate()
    {
        Start();
    }
}
