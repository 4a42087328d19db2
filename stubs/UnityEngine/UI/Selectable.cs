// Stand-in for Unity's engine (UnityEngine.UI controls): Selectable, Button, InputField, Slider, Toggle keep their values and raise their events.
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

        public virtual void Select() { EventSystem.current.SetSelectedGameObject(gameObject); }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // A click reaches the listeners only while the button is active and interactable.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && interactable)
            {
                onClick.Invoke();
            }
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        Text m_TextComponent;
        Graphic m_Placeholder;
        string m_Text = "";

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public int characterLimit;
        public ContentType contentType;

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
        public bool isFocused { get; private set; }

        // A new text is cut to characterLimit, shown by textComponent (the placeholder only while
        // empty) and raises onValueChanged.
        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (characterLimit > 0 && value.Length > characterLimit)
                {
                    value = value.Substring(0, characterLimit);
                }
                if (m_Text == value)
                {
                    return;
                }
                m_Text = value;
                textComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin ? new string('*', value.Length) : value;
                if (m_Placeholder != null)
                {
                    m_Placeholder.enabled = value.Length == 0;
                }
                onValueChanged.Invoke(m_Text);
            }
        }

        public void ActivateInputField() { isFocused = true; }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        float m_MinValue;
        float m_MaxValue = 1f;
        bool m_WholeNumbers;
        float m_Value;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value); } }

        public float value { get { return m_Value; } set { Set(value); } }

        // Clamped to the range (rounded for whole numbers); only a change raises onValueChanged.
        void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
            {
                v = Mathf.Round(v);
            }
            if (m_Value != v)
            {
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn != value)
                {
                    m_IsOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && interactable)
            {
                isOn = !isOn;
            }
        }
    }
}
