// Stand-in for Unity's uGUI package (UnityEngine.UI, UnityEngine.EventSystems) and the Canvas component:
// plain components that keep their state and raise their events, written from the calls in src/.
// Nothing is drawn; Button, Toggle and Slider run their listeners as Unity's do.
// The event system's selection moves by position and presses the selected button, as the UI input module does.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        /// <summary>True while the component is enabled and its GameObject is active in the hierarchy.</summary>
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    /// <summary>
    /// Keeps the selected UI object. The first enabled event system is current, as in Unity.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _eventSystems = new List<EventSystem>();

        [SerializeField] private GameObject m_FirstSelected;
        private GameObject _currentSelected;

        public static EventSystem current => _eventSystems.Count > 0 ? _eventSystems[0] : null;

        public GameObject firstSelectedGameObject
        {
            get { return m_FirstSelected; }
            set { m_FirstSelected = value; }
        }

        public GameObject currentSelectedGameObject => _currentSelected;

        public void SetSelectedGameObject(GameObject selected)
        {
            _currentSelected = selected;
        }

        /// <summary>
        /// The stand-in's own: what the UI input module does when a pad navigates: the selection moves to the
        /// selectable found that way from the selected one, and the screen shows it (`selected: name`).
        /// </summary>
        public void Move(Vector2 direction)
        {
            var next = _currentSelected != null && _currentSelected.TryGetComponent(out Selectable selected) ? selected.FindSelectable(direction) : null;
            if (next == null)
            {
                return;
            }
            SetSelectedGameObject(next.gameObject);
            Console.WriteLine("selected: " + next.name);
        }

        /// <summary>The stand-in's own: what the UI input module does on a pad's submit: the selected button is pressed.</summary>
        public void Submit()
        {
            if (_currentSelected != null && _currentSelected.TryGetComponent(out Button button))
            {
                button.OnSubmit(new BaseEventData(this));
            }
        }

        protected virtual void OnEnable()
        {
            _eventSystems.Add(this);
        }

        protected virtual void OnDisable()
        {
            _eventSystems.Remove(this);
        }

        /// <summary>The input module selects the first selected object when it starts and nothing is selected yet.</summary>
        protected virtual void Start()
        {
            if (_currentSelected == null && m_FirstSelected != null)
            {
                SetSelectedGameObject(m_FirstSelected);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public struct SpriteState
    {
        public Sprite disabledSprite { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color pressedColor { get; set; }
        public Color highlightedColor { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            pressedColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 1f),
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f)
        };
    }

    /// <summary>Base of the interactive controls. Select makes this the current event system's selection.</summary>
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private SpriteState m_SpriteState;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public SpriteState spriteState
        {
            get { return m_SpriteState; }
            set { m_SpriteState = value; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        /// <summary>The target graphic as an Image; a scene without one set uses the Image beside the control.</summary>
        public Image image
        {
            get
            {
                if (m_TargetGraphic == null)
                {
                    m_TargetGraphic = GetComponent<Image>();
                }
                return m_TargetGraphic as Image;
            }
            set { m_TargetGraphic = value; }
        }

        public virtual bool IsInteractable()
        {
            return m_Interactable;
        }

        /// <summary>
        /// Automatic navigation, from positions: of the other shown, interactable selectables lying that way, the one
        /// scored highest by the distance along the direction over the squared distance, as Unity scores them.
        /// </summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Selectable best = null;
            float bestScore = 0f;
            foreach (var selectable in FindObjectsOfType<Selectable>())
            {
                Vector3 offset = selectable.transform.position - transform.position;
                float dot = Vector3.Dot(dir, offset);
                if (selectable == this || !selectable.IsActive() || !selectable.IsInteractable() || dot <= 0f)
                {
                    continue;
                }
                float score = dot / offset.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = selectable;
                }
            }
            return best;
        }

        public virtual void Select()
        {
            if (EventSystem.current == null)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => m_OnClick;

        /// <summary>A press (click or submit) runs the listeners while the button is active and interactable.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool m_IsOn;
        private ToggleGroup m_Group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>The group of which it is one choice.</summary>
        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group?.Toggles.Remove(this);
                m_Group = value;
                m_Group?.Toggles.Add(this);
            }
        }

        /// <summary>
        /// In a group, a toggle switched on switches the others off, and the last one on stays on (its listeners still
        /// hear it, as Unity's do).
        /// </summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                if (m_Group != null && (m_IsOn || !m_Group.Toggles.Exists(x => x.m_IsOn)))
                {
                    m_IsOn = true;
                    m_Group.Toggles.FindAll(x => x != this).ForEach(x => x.isOn = false);
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }
    }

    /// <summary>Toggles of which one is on at a time (Toggle.group).</summary>
    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> Toggles = new List<Toggle>();
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged => m_OnValueChanged;

        /// <summary>Changing the bound clamps the value again, which notifies when the value moves.</summary>
        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                if (m_MaxValue == value)
                {
                    return;
                }
                m_MaxValue = value;
                Set(m_Value, true);
            }
        }

        public virtual float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float clamped = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == clamped)
            {
                return;
            }
            m_Value = clamped;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(clamped);
            }
        }
    }
}
