using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Единая точка чтения ввода через новую Input System.
/// Клавиатура и мышь читаются напрямую (Keyboard/Mouse), геймпад — отдельно,
/// так оба варианта управляются одновременно, без переключения в инспекторе.
/// </summary>
public static class GameInput
{
    /// <summary>Движение: WASD / стрелки / левый стик. Длина не больше 1.</summary>
    public static Vector2 Move
    {
        get
        {
            Vector2 move = Vector2.zero;

            Keyboard keyboard = Keyboard.current;
            if (keyboard != null)
            {
                if (keyboard.wKey.isPressed || keyboard.upArrowKey.isPressed) move.y += 1;
                if (keyboard.sKey.isPressed || keyboard.downArrowKey.isPressed) move.y -= 1;
                if (keyboard.dKey.isPressed || keyboard.rightArrowKey.isPressed) move.x += 1;
                if (keyboard.aKey.isPressed || keyboard.leftArrowKey.isPressed) move.x -= 1;
            }

            Gamepad gamepad = Gamepad.current;
            if (gamepad != null)
            {
                move += gamepad.leftStick.ReadValue();
            }

            // Keys and stick are added together, then clamped, so diagonal keys or key plus stick
            // never go above length 1.
            return Vector2.ClampMagnitude(move, 1f);
        }
    }

    /// <summary>Прыжок/ухватиться: Space / нижняя кнопка геймпада. Только в момент нажатия.</summary>
    public static bool JumpPressed
    {
        get
        {
            return (Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame)
                || (Gamepad.current != null && Gamepad.current.buttonSouth.wasPressedThisFrame);
        }
    }

    /// <summary>Удержание прыжка: Space / нижняя кнопка геймпада.</summary>
    public static bool JumpHeld
    {
        get
        {
            return (Keyboard.current != null && Keyboard.current.spaceKey.isPressed)
                || (Gamepad.current != null && Gamepad.current.buttonSouth.isPressed);
        }
    }

    /// <summary>Бег: левый Shift / нажатый левый стик.</summary>
    public static bool Sprint
    {
        get
        {
            return (Keyboard.current != null && Keyboard.current.leftShiftKey.isPressed)
                || (Gamepad.current != null && Gamepad.current.leftStickButton.isPressed);
        }
    }

    /// <summary>Прицеливание: ПКМ. Только мышь.</summary>
    public static bool Aim
    {
        get
        {
            // There is no gamepad aim input, so on a gamepad alone this is always false.
            return Mouse.current != null && Mouse.current.rightButton.isPressed;
        }
    }

    /// <summary>Взаимодействие: E / левая кнопка геймпада.</summary>
    public static bool InteractPressed
    {
        get
        {
            return (Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame)
                || (Gamepad.current != null && Gamepad.current.buttonWest.wasPressedThisFrame);
        }
    }

    /// <summary>Поставить: G / верхняя кнопка геймпада.</summary>
    public static bool PlacePressed
    {
        get
        {
            return (Keyboard.current != null && Keyboard.current.gKey.wasPressedThisFrame)
                || (Gamepad.current != null && Gamepad.current.buttonNorth.wasPressedThisFrame);
        }
    }

    /// <summary>Отмена: Q / правая кнопка геймпада.</summary>
    public static bool CancelPressed
    {
        get
        {
            // Q is also RotateLeftPressed, so one press can cancel and rotate on the same frame.
            return (Keyboard.current != null && Keyboard.current.qKey.wasPressedThisFrame)
                || (Gamepad.current != null && Gamepad.current.buttonEast.wasPressedThisFrame);
        }
    }

    /// <summary>Позиция курсора в пикселях экрана; без мыши — центр экрана.</summary>
    public static Vector2 MousePosition
    {
        get
        {
            if (Mouse.current == null)
                return new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            return Mouse.current.position.ReadValue();
        }
    }

    /// <summary>Прокрутка колёсика мыши: вверх — больше нуля, вниз — меньше.</summary>
    public static float Scroll
    {
        get
        {
            if (Mouse.current == null)
                return 0f;
            // Прокрутка приходит в единицах по 120 на шаг колёсика
            return Mouse.current.scroll.ReadValue().y / 120f;
        }
    }

    /// <summary>Повернуть против часовой: Q.</summary>
    public static bool RotateLeftPressed
    {
        get { return Keyboard.current != null && Keyboard.current.qKey.wasPressedThisFrame; }
    }

    /// <summary>Повернуть по часовой: E.</summary>
    public static bool RotateRightPressed
    {
        // E is also InteractPressed, so both can trigger on the same press.
        get { return Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame; }
    }
}
