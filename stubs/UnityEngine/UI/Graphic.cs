// Stand-in for Unity's engine (UnityEngine.UI graphics): Graphic, Text, Image, RawImage keep their values; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, MiddleCenter }

    public class TextGenerator
    {
        public int fontSizeUsedForBestFit;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        static Material uiDefault;
        Material m_Material;

        public Color color = Color.white;

        // Never null: with no material set it is the default UI material, as in Unity.
        public virtual Material material
        {
            get { return m_Material ?? (uiDefault ?? (uiDefault = new Material { name = "Default UI Material" })); }
            set { m_Material = value; }
        }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        // Tweens the rendered alpha only; color keeps its value.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
    }

    public class Text : Graphic
    {
        string m_Text = "";
        readonly TextGenerator generator = new TextGenerator();

        public int fontSize = 14;
        public bool supportRichText = true;
        public bool resizeTextForBestFit;
        public int resizeTextMaxSize = 40;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        // Best fit uses the largest size allowed; nothing is measured.
        public TextGenerator cachedTextGenerator
        {
            get
            {
                generator.fontSizeUsedForBestFit = resizeTextForBestFit ? resizeTextMaxSize : fontSize;
                return generator;
            }
        }
    }

    public class Image : Graphic
    {
        float m_FillAmount = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
        public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
    }
}
