// Stand-in for Unity's Input System package (UnityEngine.InputSystem, not served here): Keyboard.current and Mouse.current with
// their controls, InputAction/InputActionMap/CallbackContext. Stand-in only: Keyboard.current.Press(key) and
// Mouse.current.Press(button[, over]) make a control read as pressed during the next frame only (the host's keyboard and mouse);
// enabled actions bound to a pressed control raise started/performed/canceled in that frame.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock,
        PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public class InputControl
    {
        public string name { get; internal set; } = "";
        public string path { get; internal set; } = "";
        public InputDevice device { get; internal set; }
        public virtual object ReadValueAsObject() => null;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
        public override object ReadValueAsObject() => ReadValue();
    }

    public class ButtonControl : InputControl<float>
    {
        internal bool _pending, _down, _wasDown;
        public bool isPressed => _down;
        public bool wasPressedThisFrame => _down && !_wasDown;
        public bool wasReleasedThisFrame => !_down && _wasDown;
        public override float ReadValue() => _down ? 1f : 0f;
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
        public string displayName => name;
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 _value;
        public override Vector2 ReadValue() => _value;
    }

    public abstract class InputDevice : InputControl
    {
        internal readonly List<ButtonControl> _buttons = new();

        protected T Control<T>(string controlName, T control) where T : InputControl
        {
            control.name = controlName;
            control.path = $"/{name}/{controlName}";
            control.device = this;
            if (control is ButtonControl b) _buttons.Add(b);
            return control;
        }

        internal void BeginFrame()
        {
            lock (_buttons)
                foreach (var b in _buttons) { b._wasDown = false; b._down = b._pending; b._pending = false; }
            InputAction.Fire(this);
        }

        internal void EndFrame()
        {
            lock (_buttons)
                foreach (var b in _buttons) { b._wasDown = b._down; b._down = false; }
            InputAction.Fire(this);
        }

        internal InputControl FindControl(string controlPath)
        {
            lock (_buttons) return _buttons.FirstOrDefault(b => string.Equals(b.path, controlPath, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class Keyboard : InputDevice
    {
        private readonly KeyControl[] _keys;
        public static Keyboard current { get; } = new();

        private Keyboard()
        {
            name = "Keyboard";
            path = "/Keyboard";
            _keys = Enum.GetValues<Key>().Select(k => Control(KeyName(k), new KeyControl { keyCode = k })).ToArray();
            anyKey = Control("anyKey", new ButtonControl());
            shiftKey = Control("shift", new ButtonControl());
            ctrlKey = Control("ctrl", new ButtonControl());
            altKey = Control("alt", new ButtonControl());
        }

        private static string KeyName(Key k) => k switch
        {
            Key.LeftCtrl => "leftCtrl", Key.RightCtrl => "rightCtrl",
            _ => char.ToLowerInvariant(k.ToString()[0]) + k.ToString()[1..],
        };

        // Stand-in only: the key reads as pressed during the next frame.
        public void Press(Key key)
        {
            lock (_buttons)
            {
                this[key]._pending = true;
                anyKey._pending = true;
                if (key is Key.LeftShift or Key.RightShift) shiftKey._pending = true;
                if (key is Key.LeftCtrl or Key.RightCtrl) ctrlKey._pending = true;
                if (key is Key.LeftAlt or Key.RightAlt) altKey._pending = true;
            }
        }

        public KeyControl this[Key key] => _keys[(int)key];
        public ButtonControl anyKey { get; }
        public ButtonControl shiftKey { get; }
        public ButtonControl ctrlKey { get; }
        public ButtonControl altKey { get; }
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl slashKey => this[Key.Slash];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl backspaceKey => this[Key.Backspace];
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new();
        internal GameObject _over;

        private Mouse()
        {
            name = "Mouse";
            path = "/Mouse";
            leftButton = Control("leftButton", new ButtonControl());
            rightButton = Control("rightButton", new ButtonControl());
            middleButton = Control("middleButton", new ButtonControl());
            position = Control("position", new Vector2Control());
            scroll = Control("scroll", new Vector2Control());
        }

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control position { get; }
        public Vector2Control scroll { get; }

        // Stand-in only: the button (left if none) reads as pressed during the next frame; `over` is the UI object under the
        // pointer then (none: the click lands outside every UI object), as EventSystem.IsPointerOverGameObject tells.
        public void Press(ButtonControl button = null, GameObject over = null)
        {
            lock (_buttons) (button ?? leftButton)._pending = true;
            _over = over;
        }
    }

    public class InputActionMap
    {
        internal readonly List<InputAction> _actions = new();
        public string name { get; }
        public bool enabled { get; private set; }
        public InputActionMap(string name = null) => this.name = name;
        public IReadOnlyList<InputAction> actions => _actions;
        public InputAction FindAction(string actionName, bool throwIfNotFound = false) =>
            _actions.FirstOrDefault(a => a.name == actionName) ?? (throwIfNotFound ? throw new ArgumentException(actionName) : null);
        public InputAction this[string actionName] => FindAction(actionName, true);
        public void Enable() { enabled = true; foreach (var a in _actions) a.Enable(); }
        public void Disable() { enabled = false; foreach (var a in _actions) a.Disable(); }
    }

    public static class InputActionSetupExtensions
    {
        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string groups = null, string expectedControlLayout = null)
        {
            var action = new InputAction(name, type, binding) { actionMap = map };
            map._actions.Add(action);
            if (map.enabled) action.Enable();
            return action;
        }
    }

    public class InputAction
    {
        private static readonly List<InputAction> Enabled = new();
        private readonly List<string> _bindings = new();

        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public InputControl activeControl { get; private set; }
        public event Action<CallbackContext> started, performed, canceled;

        public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null,
            string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null) _bindings.Add(binding);
        }

        public void AddBinding(string path) => _bindings.Add(path);

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            phase = InputActionPhase.Waiting;
            lock (Enabled) Enabled.Add(this);
        }

        public void Disable()
        {
            enabled = false;
            phase = InputActionPhase.Disabled;
            lock (Enabled) Enabled.Remove(this);
        }

        private IEnumerable<ButtonControl> Controls() =>
            _bindings.Select(b => (InputControl)Keyboard.current.FindControl(b) ?? Mouse.current.FindControl(b)).OfType<ButtonControl>();

        public bool IsPressed() => Controls().Any(c => c.isPressed);
        public bool WasPressedThisFrame() => Controls().Any(c => c.wasPressedThisFrame);
        public bool WasReleasedThisFrame() => Controls().Any(c => c.wasReleasedThisFrame);
        public bool triggered => WasPressedThisFrame();
        public TValue ReadValue<TValue>() where TValue : struct =>
            activeControl is InputControl<TValue> c ? c.ReadValue() : (TValue)Convert.ChangeType(IsPressed() ? 1f : 0f, typeof(TValue));

        // Raises the callbacks of the enabled actions whose controls on the device changed this frame.
        internal static void Fire(InputDevice device)
        {
            List<InputAction> actions;
            lock (Enabled) actions = Enabled.ToList();
            foreach (var a in actions)
            {
                var control = a.Controls().FirstOrDefault(c => c.device == device && (c.wasPressedThisFrame || c.wasReleasedThisFrame));
                if (control == null) continue;
                a.activeControl = control;
                if (control.wasPressedThisFrame)
                {
                    a.Raise(a.started, InputActionPhase.Started);
                    a.Raise(a.performed, InputActionPhase.Performed);
                }
                else a.Raise(a.canceled, InputActionPhase.Canceled);
                a.phase = control.isPressed ? InputActionPhase.Performed : InputActionPhase.Waiting;
            }
        }

        private void Raise(Action<CallbackContext> handlers, InputActionPhase p)
        {
            phase = p;
            if (handlers == null) return;
            foreach (Action<CallbackContext> h in handlers.GetInvocationList())
            {
                try { h(new CallbackContext(this, p)); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public readonly struct CallbackContext
        {
            private readonly InputActionPhase _phase;
            internal CallbackContext(InputAction action, InputActionPhase phase) { this.action = action; _phase = phase; }
            public InputAction action { get; }
            public InputControl control => action?.activeControl;
            public InputActionPhase phase => _phase;
            public bool started => _phase == InputActionPhase.Started;
            public bool performed => _phase == InputActionPhase.Performed;
            public bool canceled => _phase == InputActionPhase.Canceled;
            public double time => Time.time;
            public TValue ReadValue<TValue>() where TValue : struct => action?.ReadValue<TValue>() ?? default;
            public bool ReadValueAsButton() => action != null && action.IsPressed();
        }
    }
}
