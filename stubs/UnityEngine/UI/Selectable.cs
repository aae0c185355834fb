// Stand-in for UnityEngine.UI's selectables: Button, Toggle, Slider and InputField keep their values and call their
// listeners when the pointer clicks them (through the EventSystem), when the code sets them, or when an edit ends.
// Values behind properties are kept in Unity's serialized names (m_IsOn, m_Value, m_MinValue, m_MaxValue, m_Text).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color disabledColor;
    }

    public struct Navigation
    {
        public enum Mode { None }

        public Mode mode;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        public bool interactable = true;
        public ColorBlock colors = new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f)
        };
        public Navigation navigation;

        public Image image { get { return GetComponent<Image>(); } }

        // Interactable, and so is every enabled canvas group above it.
        protected bool IsInteractable()
        {
            return interactable && Array.TrueForAll(GetComponentsInParent<CanvasGroup>(), g => !g.enabled || g.interactable);
        }

        public void Select()
        {
            if (EventSystem.current) EventSystem.current.Select(gameObject);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable()) EventSystem.current.Select(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent {}

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> {}

        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> {}

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        public float value
        {
            get { return m_Value; }
            set
            {
                value = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (m_Value == value) return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    // Selecting the field (a tap, or Select) starts an edit; the text typed then goes in, up to characterLimit (0: no limit);
    // Return, or selecting something else, ends the edit (onEndEdit); Escape ends it canceled, the text as it was.
    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> {}

        [SerializeField] string m_Text = "";
        public int characterLimit;
        public SubmitEvent onEndEdit = new SubmitEvent();
        bool editing, canceled;
        string original;

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                m_Text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
            }
        }
        public bool wasCanceled { get { return canceled; } }

        public void ActivateInputField()
        {
            if (editing || !isActiveAndEnabled || !IsInteractable()) return;
            editing = true;
            canceled = false;
            original = m_Text;
        }

        internal void EndEdit()
        {
            if (!editing) return;
            editing = false;
            onEndEdit.Invoke(m_Text);
        }

        internal void ProcessKeys()
        {
            if (!editing || !isActiveAndEnabled) return;
            foreach (char ch in Input.Typed) text = ch != '\b' ? text + ch : text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                canceled = true;
                m_Text = original;
                EndEdit();
            }
            else if (Input.GetKeyDown(KeyCode.Return)) EndEdit();
        }
    }
}
