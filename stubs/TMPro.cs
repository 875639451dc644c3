// Stand-in for TextMesh Pro (namespace TMPro): text components, font assets, input field and dropdown,
// written from the calls in src/. Nothing is drawn: a text shown on screen is printed instead, as
// `name: text` on standard output whenever it changes while its GameObject is active in the hierarchy.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>Placeholder font art; Resources.Load hands out a blank one.</summary>
    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private TMP_FontAsset m_fontAsset;
        [SerializeField] private float m_fontSize = 36f;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                if (m_text == value)
                {
                    return;
                }
                m_text = value;
                if (gameObject.activeInHierarchy)
                {
                    Console.WriteLine(gameObject.name + ": " + value);
                }
            }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        /// <summary>The alpha of the text color.</summary>
        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>An editable text box; its text is shown (printed) like a text component's.</summary>
    public class TMP_InputField : Selectable
    {
        [SerializeField] private string m_Text = "";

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
                if (gameObject.activeInHierarchy)
                {
                    Console.WriteLine(gameObject.name + ": " + value);
                }
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text => m_Text;
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public TMP_Text captionText
        {
            get { return m_CaptionText; }
            set { m_CaptionText = value; }
        }

        public List<OptionData> options => m_Options;

        public DropdownEvent onValueChanged => m_OnValueChanged;

        /// <summary>Setting a different index (clamped to the options) shows that option and notifies.</summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                if (m_Options.Count == 0)
                {
                    return;
                }
                int clamped = Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (clamped == m_Value)
                {
                    return;
                }
                m_Value = clamped;
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        /// <summary>The caption shows the selected option's text.</summary>
        public void RefreshShownValue()
        {
            if (m_CaptionText == null)
            {
                return;
            }
            bool hasOption = m_Value >= 0 && m_Value < m_Options.Count;
            m_CaptionText.text = hasOption ? m_Options[m_Value].text ?? "" : "";
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                m_Options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public bool IsExpanded { get; private set; }

        public void Hide()
        {
            IsExpanded = false;
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }
}
