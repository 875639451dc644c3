// Stand-in for Unity's Input System package (UnityEngine.InputSystem): devices with their change event,
// actions with their performed callbacks and per-frame press state, and the PlayerInput component,
// written from the calls in src/. Nothing reads hardware: the start adds devices with InputSystem.AddDevice
// and drives actions with the stand-in's own InputAction.Press/Release.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange
    {
        Added,
        Removed,
        Disconnected,
        Reconnected,
        Enabled,
        Disabled,
        ConfigurationChanged
    }

    public class InputDevice
    {
    }

    public class Gamepad : InputDevice
    {
    }

    public class Joystick : InputDevice
    {
    }

    public static class InputSystem
    {
        private static readonly List<InputDevice> _devices = new List<InputDevice>();

        /// <summary>Frames completed since the input system was first used; "this frame" is the one now running or about to run.</summary>
        internal static int FrameIndex { get; private set; }

        static InputSystem()
        {
            Engine.Frame += () => FrameIndex++;
        }

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        /// <summary>The most recently added device of the type, or null.</summary>
        public static TDevice GetDevice<TDevice>() where TDevice : InputDevice
        {
            for (int i = _devices.Count - 1; i >= 0; i--)
            {
                if (_devices[i] is TDevice device)
                {
                    return device;
                }
            }
            return null;
        }

        /// <summary>Connects a new device of the type (how the start plugs in a gamepad).</summary>
        public static TDevice AddDevice<TDevice>() where TDevice : InputDevice
        {
            TDevice device = Activator.CreateInstance<TDevice>();
            _devices.Add(device);
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
            return device;
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (_devices.Remove(device))
            {
                onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
            }
        }
    }

    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    /// <summary>
    /// A named action. Button actions perform when pressed; Value actions when pressed or when the held
    /// value changes; PassThrough actions on every change, release included.
    /// </summary>
    public class InputAction
    {
        public struct CallbackContext
        {
            internal CallbackContext(InputAction action)
            {
                this.action = action;
            }

            public InputAction action { get; }
        }

        private object _value;
        private bool _isPressed;
        private int _pressedFrame = -1;
        private int _releasedFrame = -1;

        public InputAction(string name = null, InputActionType type = default)
        {
            this.name = name;
            this.type = type;
        }

        public string name { get; }

        public InputActionType type { get; }

        public event Action<CallbackContext> performed;

        public TValue ReadValue<TValue>() where TValue : struct
        {
            return _value is TValue value ? value : default;
        }

        public bool WasPressedThisFrame()
        {
            return _pressedFrame == InputSystem.FrameIndex;
        }

        public bool WasReleasedThisFrame()
        {
            return _releasedFrame == InputSystem.FrameIndex;
        }

        /// <summary>
        /// The stand-in's own: actuates the action with a value (1 for a button when none is given), as a
        /// control bound to it would.
        /// </summary>
        public void Press(object value = null)
        {
            bool wasPressed = _isPressed;
            bool changed = !Equals(_value, value ?? 1f);
            _value = value ?? 1f;
            _isPressed = true;
            if (!wasPressed)
            {
                _pressedFrame = InputSystem.FrameIndex;
            }
            if (!wasPressed || (changed && type != InputActionType.Button))
            {
                performed?.Invoke(new CallbackContext(this));
            }
        }

        /// <summary>The stand-in's own: lets go of the action; its value goes back to zero.</summary>
        public void Release()
        {
            if (!_isPressed)
            {
                return;
            }
            _value = null;
            _isPressed = false;
            _releasedFrame = InputSystem.FrameIndex;
            if (type == InputActionType.PassThrough)
            {
                performed?.Invoke(new CallbackContext(this));
            }
        }
    }

    /// <summary>The actions a PlayerInput uses; the stand-in's own constructor lists them.</summary>
    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputAction> _actions;

        public InputActionAsset(params InputAction[] actions)
        {
            _actions = new List<InputAction>(actions);
        }

        public InputAction this[string actionNameOrId]
        {
            get
            {
                InputAction action = FindAction(actionNameOrId);
                if (action == null)
                {
                    throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "'");
                }
                return action;
            }
        }

        public InputAction FindAction(string actionNameOrId)
        {
            return _actions.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] private InputActionAsset m_Actions;

        public InputActionAsset actions
        {
            get { return m_Actions; }
            set { m_Actions = value; }
        }
    }
}
