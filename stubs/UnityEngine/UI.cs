// Stand-in for Unity's UnityEngine.UI: the widgets as plain state; clicks reach them through the EventSystems handler interfaces.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Material material { get; set; }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        // Interactable itself and not blocked by a CanvasGroup above it, as in Unity.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            // Unity stops this walk at a CanvasGroup with ignoreParentGroups; here every group up
            // to the root counts.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && !g.interactable) return false;
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// eventData is ignored, so any button clicks; Unity's Button answers only the left one.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool m_IsOn;
        // Setting a new value raises onValueChanged, as Unity does.
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(m_IsOn);
            }
        }

        /// <summary>
        /// Like Button, any pointer button toggles; Unity's Toggle needs the left one.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        /// <summary>
        /// Unity's Slider also has a minValue setter and wholeNumbers; here the minimum stays 0.
        /// </summary>
        float m_MinValue = 0f, m_MaxValue = 1f, m_Value;
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }
        public virtual float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }
        public ScrollEvent onValueChanged = new ScrollEvent();
        float m_Value;
        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        string m_Text = "";
        /// <summary>
        /// Unity's InputField also enforces characterLimit and raises onValueChanged; here the text
        /// is only stored.
        /// </summary>
        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }
        public class DropdownEvent : UnityEvent<int> { }

        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public Text captionText { get; set; }
        int m_Value;
        // Clamped to the options; the caption shows the selected option; a change raises onValueChanged (as Unity).
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || options.Count == 0) return;
                m_Value = System.Math.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = options.Count > 0 ? options[System.Math.Clamp(m_Value, 0, options.Count - 1)].text : "";
        }
    }
}
