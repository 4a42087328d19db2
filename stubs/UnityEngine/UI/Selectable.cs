// Stand-in for Unity's engine (UnityEngine.UI controls): Selectable, Button, InputField, Slider, Toggle keep their values.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // A child that the missing prefab would carry; a child of an asset (a loaded prefab) is an asset too.
    static class UIChild
    {
        internal static T Make<T>(Component owner, string name) where T : Component
        {
            bool asset = owner.gameObject.asset;
            GameObject g = new GameObject(name, true, !asset) { asset = asset };
            g.transform.SetParent(owner.transform, false);
            return g.AddComponent<T>();
        }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        // Nothing reads the selection here.
        public virtual void Select() { }
    }

    public class Button : Selectable
    {
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        Text m_TextComponent;
        Graphic m_Placeholder;
        string m_Text = "";

        public SubmitEvent onEndEdit = new SubmitEvent();

        // Made on first use as children "Text" and "Placeholder", as Unity's menu makes every input field.
        public Text textComponent { get { return m_TextComponent ?? (m_TextComponent = UIChild.Make<Text>(this, "Text")); } set { m_TextComponent = value; } }
        public Graphic placeholder
        {
            get
            {
                if ((object)m_Placeholder == null)
                {
                    m_Placeholder = UIChild.Make<Text>(this, "Placeholder");
                    m_Placeholder.enabled = m_Text.Length == 0;
                }
                return m_Placeholder;
            }
            set { m_Placeholder = value; }
        }

        // A new text is shown by textComponent (the placeholder only while empty).
        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value)
                {
                    return;
                }
                m_Text = value;
                textComponent.text = value;
                if (m_Placeholder != null)
                {
                    m_Placeholder.enabled = value.Length == 0;
                }
            }
        }

        public void ActivateInputField() { }
    }

    public class Slider : Selectable
    {
        float m_MinValue;
        float m_MaxValue = 1f;
        float m_Value;

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }

        public float value { get { return m_Value; } set { Set(value); } }

        // Clamped to the range.
        void Set(float input)
        {
            m_Value = Mathf.Clamp(input, m_MinValue, m_MaxValue);
        }
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }
}
