// A stand-in for the Unity engine (the Input System package and the old Input class), written for
// this project. Plain: keyboard and mouse, whose controls the host presses,
// releases and moves between frames; InputSystem.Update, called by the frame loop, turns what the
// host did since the last frame into this frame's state.
//
// Host API:
//   Keyboard.current.Press(Key.Space) / Release(Key.Space)      (any Key; Enum.Parse<Key>("W") for names)
//   Mouse.current.Press(MouseButton.Left) / Release(...)        (Left, Right, Middle)
//   Mouse.current.MoveTo(new Vector2(x, y))                     (screen pixels, origin bottom-left)
//   Every ButtonControl also has Press() and Release().
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    // Unity's key names. The values are only distinct numbers.
    public enum Key
    {
        None,
        Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
        LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta,
        ContextMenu, Escape, LeftArrow, RightArrow, UpArrow, DownArrow,
        Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen,
        ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public enum MouseButton { Left, Right, Middle }

    /// <summary>A button or key. The host's presses and releases wait for the next InputSystem.Update.</summary>
    public class ButtonControl
    {
        private bool hostDown;       // what the host holds now
        private bool pendingPress;   // went down since the last update
        private bool pendingRelease; // went up since the last update

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        public float ReadValue() => isPressed ? 1f : 0f;

        /// <summary>Host: the control goes down (nothing if it is already held).</summary>
        public void Press()
        {
            if (hostDown) return;
            hostDown = true;
            pendingPress = true;
        }

        /// <summary>Host: the control comes up (nothing if it is not held).</summary>
        public void Release()
        {
            if (!hostDown) return;
            hostDown = false;
            pendingRelease = true;
        }

        // A press and a release between two frames give one frame with both flags and isPressed false.
        internal void Step()
        {
            wasPressedThisFrame = pendingPress;
            wasReleasedThisFrame = pendingRelease;
            isPressed = hostDown;
            pendingPress = pendingRelease = false;
        }
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; }
        internal KeyControl(Key key) { keyCode = key; }
    }

    public class Vector2Control
    {
        private Vector2 value;
        public Vector2 ReadValue() => value;
        internal void Set(Vector2 v) { value = v; }
    }

    public abstract class InputDevice
    {
        internal abstract void Step();
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; internal set; } = new Keyboard();

        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        public Keyboard()
        {
            foreach (Key k in Enum.GetValues(typeof(Key)))
                if (k != Key.None) keys[k] = new KeyControl(k);
        }

        public KeyControl this[Key key] =>
            keys.TryGetValue(key, out KeyControl c) ? c : throw new ArgumentOutOfRangeException(nameof(key));

        public KeyControl aKey => this[Key.A];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl gKey => this[Key.G];
        public KeyControl iKey => this[Key.I];
        public KeyControl qKey => this[Key.Q];
        public KeyControl rKey => this[Key.R];
        public KeyControl sKey => this[Key.S];
        public KeyControl wKey => this[Key.W];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl backspaceKey => this[Key.Backspace];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftShiftKey => this[Key.LeftShift];

        /// <summary>Host: press a key; it shows in the next frame.</summary>
        public void Press(Key key) => this[key].Press();
        /// <summary>Host: release a key; it shows in the next frame.</summary>
        public void Release(Key key) => this[key].Release();

        internal override void Step()
        {
            foreach (KeyControl k in keys.Values) k.Step();
        }
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; internal set; } = new Mouse();

        private Vector2 hostPosition;

        public Vector2Control position { get; } = new Vector2Control();
        /// <summary>Wheel movement this frame, 120 per notch.</summary>
        public Vector2Control scroll { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public ButtonControl middleButton { get; } = new ButtonControl();

        /// <summary>Host: move the pointer to a screen position (pixels, origin bottom-left).</summary>
        public void MoveTo(Vector2 screenPosition) { hostPosition = screenPosition; }
        public void Press(MouseButton button) => Button(button).Press();
        public void Release(MouseButton button) => Button(button).Release();

        private ButtonControl Button(MouseButton b) =>
            b == MouseButton.Left ? leftButton : b == MouseButton.Right ? rightButton : middleButton;

        internal override void Step()
        {
            position.Set(hostPosition);
            leftButton.Step();
            rightButton.Step();
            middleButton.Step();
        }
    }

    public class Gamepad : InputDevice
    {
        /// <summary>No gamepad on these machines: always null.</summary>
        public static Gamepad current { get; internal set; }

        public Vector2Control leftStick { get; } = new Vector2Control();
        public ButtonControl buttonSouth { get; } = new ButtonControl();
        public ButtonControl buttonWest { get; } = new ButtonControl();
        public ButtonControl buttonNorth { get; } = new ButtonControl();
        public ButtonControl buttonEast { get; } = new ButtonControl();
        public ButtonControl leftStickButton { get; } = new ButtonControl();

        internal override void Step() { }
    }

    public static class InputSystem
    {
        /// <summary>Called once per frame by the frame loop: what the host did since the last frame becomes this frame's state.</summary>
        public static void Update()
        {
            Keyboard.current?.Step();
            Mouse.current?.Step();
        }

        /// <summary>A full engine reset: fresh devices with everything up, pointer at 0,0, no gamepad, no event system.</summary>
        internal static void ResetState()
        {
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            Gamepad.current = null;
            EventSystems.EventSystem.ResetState();
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>The event system's input module. The EventSystem reads the mouse itself while this module is on its object and enabled.</summary>
    public class InputSystemUIInputModule : MonoBehaviour
    {
        public void AssignDefaultActions() { }
    }
}

namespace UnityEngine
{
    // The old input class's key codes (the ones a script might name); they map onto Input System keys.
    public enum KeyCode
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter, Space, Return, Escape, Backspace, Tab,
        UpArrow, DownArrow, LeftArrow, RightArrow, LeftShift, RightShift,
    }

    /// <summary>The old input class, reading the same keyboard as the Input System.</summary>
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { var c = Control(key); return c != null && c.wasPressedThisFrame; }

        private static InputSystem.KeyControl Control(KeyCode code)
        {
            InputSystem.Keyboard kb = InputSystem.Keyboard.current;
            if (kb == null || code == KeyCode.None) return null;
            string name = code.ToString();
            if (code == KeyCode.Return) name = "Enter";
            else if (code == KeyCode.KeypadEnter) name = "NumpadEnter";
            else if (name.StartsWith("Alpha")) name = "Digit" + name.Substring(5);
            else if (name.StartsWith("Keypad")) name = "Numpad" + name.Substring(6);
            return kb[Enum.Parse<InputSystem.Key>(name)];
        }
    }
}
