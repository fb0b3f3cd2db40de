// A stand-in for the Unity engine (the Input System package and the old Input class), written for
// this project. Plain: keyboard and mouse, whose controls the host presses,
// releases and moves between frames; InputSystem.Update, called by the frame loop, turns what the
// host did since the last frame into this frame's state.
//
// Host API:
//   Keyboard.current.Press(Key.Space) / Release(Key.Space)      (any Key; Enum.Parse<Key>("W") for names)
//   Mouse.current.Press(MouseButton.Left) / Release(...)        (Left, Right)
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

    public enum MouseButton { Left, Right }

    /// <summary>A button or key. The host's presses and releases wait for the next InputSystem.Update.</summary>
    public class ButtonControl
    {
        private bool hostDown;       // what the host holds now
        private bool pendingPress;   // went down since the last update

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }

        /// <summary>Host: the control goes down (nothing if it is already held).</summary>
        public void Press()
        {
            if (hostDown) return;
            hostDown = true;
            pendingPress = true;
        }

        /// <summary>Host: the control comes up.</summary>
        public void Release() { hostDown = false; }

        // A press and a release between two frames give one frame with wasPressedThisFrame and isPressed false.
        internal void Step()
        {
            wasPressedThisFrame = pendingPress;
            isPressed = hostDown;
            pendingPress = false;
        }
    }

    public class Vector2Control
    {
        private Vector2 value;
        public Vector2 ReadValue() => value;
        internal void Set(Vector2 v) { value = v; }
    }

    public class Keyboard
    {
        public static Keyboard current { get; internal set; } = new Keyboard();

        private readonly Dictionary<Key, ButtonControl> keys = new Dictionary<Key, ButtonControl>();

        public Keyboard()
        {
            foreach (Key k in Enum.GetValues(typeof(Key)))
                if (k != Key.None) keys[k] = new ButtonControl();
        }

        public ButtonControl this[Key key] =>
            keys.TryGetValue(key, out ButtonControl c) ? c : throw new ArgumentOutOfRangeException(nameof(key));

        public ButtonControl aKey => this[Key.A];
        public ButtonControl dKey => this[Key.D];
        public ButtonControl eKey => this[Key.E];
        public ButtonControl gKey => this[Key.G];
        public ButtonControl iKey => this[Key.I];
        public ButtonControl qKey => this[Key.Q];
        public ButtonControl rKey => this[Key.R];
        public ButtonControl sKey => this[Key.S];
        public ButtonControl wKey => this[Key.W];
        public ButtonControl upArrowKey => this[Key.UpArrow];
        public ButtonControl downArrowKey => this[Key.DownArrow];
        public ButtonControl leftArrowKey => this[Key.LeftArrow];
        public ButtonControl rightArrowKey => this[Key.RightArrow];
        public ButtonControl spaceKey => this[Key.Space];
        public ButtonControl enterKey => this[Key.Enter];
        public ButtonControl numpadEnterKey => this[Key.NumpadEnter];
        public ButtonControl backspaceKey => this[Key.Backspace];
        public ButtonControl escapeKey => this[Key.Escape];
        public ButtonControl leftShiftKey => this[Key.LeftShift];

        /// <summary>Host: press a key; it shows in the next frame.</summary>
        public void Press(Key key) => this[key].Press();
        /// <summary>Host: release a key; it shows in the next frame.</summary>
        public void Release(Key key) => this[key].Release();

        internal void Step()
        {
            foreach (ButtonControl k in keys.Values) k.Step();
        }
    }

    public class Mouse
    {
        public static Mouse current { get; internal set; } = new Mouse();

        private Vector2 hostPosition;

        public Vector2Control position { get; } = new Vector2Control();
        /// <summary>Wheel movement this frame, 120 per notch.</summary>
        public Vector2Control scroll { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();

        /// <summary>Host: move the pointer to a screen position (pixels, origin bottom-left).</summary>
        public void MoveTo(Vector2 screenPosition) { hostPosition = screenPosition; }
        public void Press(MouseButton button) => Button(button).Press();
        public void Release(MouseButton button) => Button(button).Release();

        private ButtonControl Button(MouseButton b) => b == MouseButton.Left ? leftButton : rightButton;

        internal void Step()
        {
            position.Set(hostPosition);
            leftButton.Step();
            rightButton.Step();
        }
    }

    public class Gamepad
    {
        /// <summary>No gamepad on these machines: always null.</summary>
        public static Gamepad current => null;

        public Vector2Control leftStick { get; } = new Vector2Control();
        public ButtonControl buttonSouth { get; } = new ButtonControl();
        public ButtonControl buttonWest { get; } = new ButtonControl();
        public ButtonControl buttonNorth { get; } = new ButtonControl();
        public ButtonControl buttonEast { get; } = new ButtonControl();
        public ButtonControl leftStickButton { get; } = new ButtonControl();
    }

    public static class InputSystem
    {
        /// <summary>Called once per frame by the frame loop: what the host did since the last frame becomes this frame's state.</summary>
        public static void Update()
        {
            Keyboard.current?.Step();
            Mouse.current?.Step();
        }

        /// <summary>A full engine reset: fresh devices with everything up, pointer at 0,0.</summary>
        internal static void ResetState()
        {
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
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
    // The old input class's key codes: the ones the scripts name, each the Input System key of the same name.
    public enum KeyCode { None, F }

    /// <summary>The old input class, reading the same keyboard as the Input System.</summary>
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            InputSystem.Keyboard kb = InputSystem.Keyboard.current;
            return kb != null && key != KeyCode.None && kb[Enum.Parse<InputSystem.Key>(key.ToString())].wasPressedThisFrame;
        }
    }
}
