// Stand-in for Unity's Input System package (UnityEngine.InputSystem, not served here): Keyboard.current and Mouse.current with
// the controls the game and the project read, InputAction/InputActionMap/CallbackContext. Stand-in only: Keyboard.current.Press(key)
// and Mouse.current.Press([over]) make a control read as pressed during the next frame only (the host's keyboard and mouse);
// enabled actions bound to a pressed control raise performed in that frame.
namespace UnityEngine.InputSystem
{
    public enum Key { None, Enter, Tab, Slash, Escape, LeftShift, RightShift }

    public enum InputActionType { Value, Button, PassThrough }

    public class InputControl
    {
        public string path { get; internal set; } = "";
        public InputDevice device { get; internal set; }
    }

    // Pressed during one frame: wasPressedThisFrame and isPressed read the same here.
    public class ButtonControl : InputControl
    {
        internal bool _pending, _down;
        public bool isPressed => _down;
        public bool wasPressedThisFrame => _down;
    }

    public class KeyControl : ButtonControl { }

    public abstract class InputDevice : InputControl
    {
        internal readonly List<ButtonControl> _buttons = new();

        protected T Control<T>(string controlName, T control) where T : ButtonControl
        {
            control.path = $"{path}/{controlName}";
            control.device = this;
            _buttons.Add(control);
            return control;
        }

        internal void BeginFrame()
        {
            lock (_buttons)
                foreach (var b in _buttons) { b._down = b._pending; b._pending = false; }
            InputAction.Fire(this);
        }

        internal void EndFrame()
        {
            lock (_buttons)
                foreach (var b in _buttons) b._down = false;
        }

        internal ButtonControl FindControl(string controlPath)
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
            path = "/Keyboard";
            _keys = Enum.GetValues<Key>().Select(k => Control(char.ToLowerInvariant(k.ToString()[0]) + k.ToString()[1..], new KeyControl())).ToArray();
            shiftKey = Control("shift", new ButtonControl());
        }

        // Stand-in only: the key reads as pressed during the next frame.
        public void Press(Key key)
        {
            lock (_buttons)
            {
                _keys[(int)key]._pending = true;
                if (key is Key.LeftShift or Key.RightShift) shiftKey._pending = true;
            }
        }

        public ButtonControl shiftKey { get; }
        public KeyControl enterKey => _keys[(int)Key.Enter];
        public KeyControl tabKey => _keys[(int)Key.Tab];
        public KeyControl slashKey => _keys[(int)Key.Slash];
        public KeyControl escapeKey => _keys[(int)Key.Escape];
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new();
        internal GameObject _over;

        private Mouse()
        {
            path = "/Mouse";
            leftButton = Control("leftButton", new ButtonControl());
        }

        public ButtonControl leftButton { get; }

        // Stand-in only: the left button reads as pressed during the next frame; `over` is the UI object under the pointer then
        // (none: the click lands outside every UI object), as EventSystem.IsPointerOverGameObject tells.
        public void Press(GameObject over = null)
        {
            lock (_buttons) leftButton._pending = true;
            _over = over;
        }
    }

    public class InputActionMap(string name = null)
    {
        internal readonly List<InputAction> _actions = new();
        public string name { get; } = name;
        public bool enabled { get; private set; }
        public void Enable() { enabled = true; foreach (var a in _actions) a.Enable(); }
        public void Disable() { enabled = false; foreach (var a in _actions) a.Disable(); }
    }

    public static class InputActionSetupExtensions
    {
        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null)
        {
            var action = new InputAction(name, binding);
            map._actions.Add(action);
            if (map.enabled) action.Enable();
            return action;
        }
    }

    public class InputAction(string name, string binding)
    {
        private static readonly List<InputAction> Enabled = new();

        public string name { get; } = name;
        public bool enabled { get; private set; }
        public event Action<CallbackContext> performed;

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            lock (Enabled) Enabled.Add(this);
        }

        public void Disable()
        {
            enabled = false;
            lock (Enabled) Enabled.Remove(this);
        }

        private ButtonControl Control() => binding == null ? null : Keyboard.current.FindControl(binding) ?? Mouse.current.FindControl(binding);

        public bool IsPressed() => Control()?.isPressed == true;

        // Raises performed for the enabled actions whose control on the device was pressed this frame.
        internal static void Fire(InputDevice device)
        {
            List<InputAction> actions;
            lock (Enabled) actions = Enabled.ToList();
            foreach (var a in actions)
            {
                if (a.Control() is not { wasPressedThisFrame: true } control || control.device != device || a.performed == null) continue;
                foreach (Action<CallbackContext> h in a.performed.GetInvocationList())
                {
                    try { h(new CallbackContext()); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        public readonly struct CallbackContext { }
    }
}
