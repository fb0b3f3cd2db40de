/*
 * Runs a code-lock safe and the on-screen keypad it opens. When the player interacts, the safe
 * locks player control, creates one keypad on first use and reuses it after that, and opens it
 * with the code length and two callbacks. The keypad takes digits from its buttons and from the
 * keyboard. It asks the safe's TrySubmit to check each full entry and reports how it closed
 * through the close callback, which runs exactly once for each Open. That callback unlocks the
 * player. On success it also opens the safe for good: it disables the blocking colliders, shows
 * the contents and swings the door.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// <summary>
/// Сейф с кодовым замком. E по сейфу открывает клавиатуру; на время ввода управление игроком
/// блокируется (PlayerController.SetControlLocked).
///
/// Введён верный код - сейф открывается окончательно: коллайдеры из collidersToDisableOnOpen выключаются,
/// содержимое включается, дверца (если назначена) поворачивается вокруг локальной оси Y.
/// Неверный код - сообщение, ввод стирается. Предметы внутри скрыты, пока сейф закрыт.
/// </summary>
public class Safe : MonoBehaviour, IInteractable
{
    /// <summary>
    /// The keypad shows one slot per character of this string and appends only the digits 0-9, and
    /// TrySubmit compares the entry by exact string equality.
    /// </summary>
    [Header("Код")]
    [SerializeField] private string correctCode = "1204";

    [Header("Содержимое (ItemPickup-объекты: батарейка и ключ от гаража)")]
    [Tooltip("Эти объекты скрыты и недоступны, пока сейф закрыт. После открытия они включаются")]
    [SerializeField] private GameObject[] contents;

    [Header("Дверца (необязательно)")]
    [Tooltip("Пустой объект на оси петель. Если пусто - дверца не анимируется")]
    [SerializeField] private Transform doorLeaf;
    /// <summary>
    /// Applied on the right of the door's starting local rotation, so the door turns about its own
    /// Y axis from wherever it stands when the safe opens.
    /// </summary>
    [Tooltip("Угол открывания вокруг оси Y, градусы. Отрицательный - в другую сторону"), SerializeField] private float openAngle = 100f;
    /// <summary>
    /// In seconds. At zero or below the animation loop never runs, and the door snaps straight to
    /// the open angle.
    /// </summary>
    [SerializeField] private float openDuration = 0.8f;

    [Tooltip("Необязательно: коллайдеры, которые перекрывают полость сейфа (например, дверца). Выключатся при открытии, чтобы можно было достать предметы")]
    [SerializeField] private Collider[] collidersToDisableOnOpen;

    [Header("Подсказки и сообщения")]
    [SerializeField] private string prompt = "Ввести код";
    [SerializeField] private string wrongCodeMessage = "Неверный код";
    [SerializeField] private string openedMessage = "Сейф открылся";

    [Header("События (звуки и т.п.)")]
    public UnityEvent onKeypadOpened;
    public UnityEvent onWrongCode;
    public UnityEvent onOpened;

    /// <summary>
    /// Created on the first Interact and reused afterwards, so each safe owns at most one keypad
    /// object.
    /// </summary>
    private SafeKeypadUI keypad;
    /// <summary>
    /// Cached on every Interact so that OnKeypadClosed and Open can reach the same player after the
    /// keypad's asynchronous close.
    /// </summary>
    private PlayerController player;
    private InteractionController messages;
    /// <summary>
    /// Only ever set to true. An opened safe stays open and refuses any further interaction.
    /// </summary>
    private bool isOpen;

    public bool IsOpen => isOpen;

    private void Awake()
    {
        // Предметы внутри скрыты с самого начала - до открытия они полностью недоступны.
        if (contents != null)
            for (int i = 0; i < contents.Length; i++)
                if (contents[i] != null)
                    contents[i].SetActive(false);
    }

    private void OnDisable()
    {
        // Если сейф выключается при открытой клавиатуре, её надо закрыть,
        // иначе курсор и управление останутся заблокированы.
        if (keypad != null && keypad.IsOpen)
            keypad.Close(false);
    }

    /// <summary>
    /// Returns null once the safe is open, and the fixed prompt text before that.
    /// </summary>
    public string GetPrompt(PlayerInventory inventory)
    {
        if (isOpen)
            return null;
        return prompt;
    }

    /// <summary>
    /// Ignores the call while the keypad is already showing, so control is not locked a second time
    /// and the pending callbacks are not replaced.
    /// </summary>
    public void Interact(PlayerInventory inventory)
    {
        if (isOpen || inventory == null)
            return;
        if (keypad != null && keypad.IsOpen)
            return;

        // If the interacting object has no PlayerController, the keypad still opens but player
        // control is not locked.
        player = inventory.GetComponent<PlayerController>();
        // TryGetComponent writes null when the component is missing, which overwrites any earlier
        // cached value. Open then shows no message.
        inventory.TryGetComponent(out messages);

        if (keypad == null)
            keypad = SafeKeypadUI.Create();

        if (player != null)
            player.SetControlLocked(true);

        // The keypad calls TrySubmit on each complete entry, and calls OnKeypadClosed once on
        // success, on Escape, or when it is disabled.
        keypad.Open(correctCode.Length, wrongCodeMessage, TrySubmit, OnKeypadClosed);
        onKeypadOpened?.Invoke();
    }

    /// <summary>
    /// Returning true lets the keypad close with success. Returning false fires onWrongCode, and
    /// the keypad then clears the entry and shows wrongCodeMessage.
    /// </summary>
    private bool TrySubmit(string code)
    {
        if (code == correctCode)
            return true;

        onWrongCode?.Invoke();
        return false;
    }

    /// <summary>
    /// Runs on every close path, so control is unlocked even when the player cancels with Escape.
    /// </summary>
    private void OnKeypadClosed(bool success)
    {
        if (player != null)
            player.SetControlLocked(false);

        if (success)
            Open();
    }

    private void Open()
    {
        // Guards against a second success running the reveal again and restarting the door
        // animation.
        if (isOpen)
            return;
        isOpen = true;

        // Коллайдеры, перекрывающие полость, выключаются - содержимое теперь доступно.
        if (collidersToDisableOnOpen != null)
            for (int i = 0; i < collidersToDisableOnOpen.Length; i++)
                if (collidersToDisableOnOpen[i] != null)
                    collidersToDisableOnOpen[i].enabled = false;

        if (contents != null)
        {
            for (int i = 0; i < contents.Length; i++)
            {
                if (contents[i] != null)
                    contents[i].SetActive(true);
            }
        }

        // The coroutine runs on this component, and by this point isOpen is already true.
        if (doorLeaf != null)
            StartCoroutine(OpenDoorRoutine());

        if (messages != null)
            messages.ShowMessage(openedMessage);

        onOpened?.Invoke();
    }

    /// <summary>
    /// With openDuration 0.8: after 0.4 s, t/openDuration is 0.5 and SmoothStep(0,1,0.5) is 0.5, so
    /// the door stands halfway. SmoothStep eases both the start and the end of the swing.
    /// </summary>
    private System.Collections.IEnumerator OpenDoorRoutine()
    {
        Quaternion from = doorLeaf.localRotation;
        Quaternion to = from * Quaternion.Euler(0f, openAngle, 0f);
        float t = 0f;
        while (t < openDuration)
        {
            t += Time.deltaTime;
            float s = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / openDuration));
            doorLeaf.localRotation = Quaternion.Slerp(from, to, s);
            yield return null;
        }
        // Sets the exact end rotation, which also covers the case where the loop never ran.
        doorLeaf.localRotation = to;
    }
}

/// <summary>
/// Экранная клавиатура сейфа (uGUI): кнопки цифр, сброс и OK, а также ввод с клавиатуры через Input System
/// (цифры, цифровой блок, Enter, Backspace). Escape закрывает без проверки кода.
/// При открытии показывает курсор, при закрытии возвращает его прежнее состояние.
/// Если на сцене нет EventSystem, создаёт его с InputSystemUIInputModule.
/// </summary>
public class SafeKeypadUI : MonoBehaviour
{
    /// <summary>
    /// Indexed by digit value: DigitKeys[d] is the top-row key for d, and PadKeys below is laid out
    /// the same way for the numpad.
    /// </summary>
    private static readonly Key[] DigitKeys =
    {
        Key.Digit0, Key.Digit1, Key.Digit2, Key.Digit3, Key.Digit4,
        Key.Digit5, Key.Digit6, Key.Digit7, Key.Digit8, Key.Digit9
    };

    private static readonly Key[] PadKeys =
    {
        Key.Numpad0, Key.Numpad1, Key.Numpad2, Key.Numpad3, Key.Numpad4,
        Key.Numpad5, Key.Numpad6, Key.Numpad7, Key.Numpad8, Key.Numpad9
    };

    private static readonly Color PanelColor = new Color(0.10f, 0.10f, 0.13f, 0.97f);
    private static readonly Color DisplayColor = new Color(0.03f, 0.05f, 0.04f, 1f);
    private static readonly Color DigitColor = new Color(0.27f, 0.27f, 0.33f, 1f);
    private static readonly Color OkColor = new Color(0.20f, 0.45f, 0.25f, 1f);
    private static readonly Color ClearColor = new Color(0.50f, 0.25f, 0.22f, 1f);
    private static readonly Color ErrorTextColor = new Color(1f, 0.35f, 0.30f);
    private static readonly Color HintTextColor = new Color(0.8f, 0.8f, 0.8f);

    /// <summary>
    /// Holds the digits entered so far. AddDigit keeps it no longer than codeLength.
    /// </summary>
    private readonly StringBuilder input = new StringBuilder();
    private Func<string, bool> onSubmit;
    private Action<bool> onClosed;
    private int codeLength = 4;
    private string wrongCodeMessage = "Неверный код";

    private GameObject root;
    private Text displayText;
    private Text messageText;
    private Font font;
    /// <summary>
    /// Captured in Open and restored in Close, so the cursor returns to its state from before the
    /// keypad.
    /// </summary>
    private bool savedCursorVisible;
    private CursorLockMode savedLockState;

    /// <summary>
    /// AddComponent runs Awake at once, so the returned keypad already has its UI built and hidden
    /// and can be opened right away.
    /// </summary>
    public static SafeKeypadUI Create()
    {
        GameObject go = new GameObject("SafeKeypadUI");
        return go.AddComponent<SafeKeypadUI>();
    }

    public bool IsOpen { get; private set; }

    private void Awake()
    {
        // Tries Unity's built-in legacy font first and falls back to an OS Arial if it is not
        // found.
        font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (font == null)
            font = Font.CreateDynamicFontFromOSFont("Arial", 16);
        EnsureEventSystem();
        BuildUI();
        root.SetActive(false);
    }

    /// <summary>
    /// Closing here restores the cursor and still delivers the close callback with false.
    /// </summary>
    private void OnDisable()
    {
        if (IsOpen)
            Close(false);
    }

    private void EnsureEventSystem()
    {
        // Without an EventSystem the buttons would never receive clicks. One is created only when
        // none exists in the scene.
        if (EventSystem.current != null || FindFirstObjectByType<EventSystem>() != null)
            return;

        GameObject go = new GameObject("EventSystem");
        go.AddComponent<EventSystem>();
        go.AddComponent<InputSystemUIInputModule>().AssignDefaultActions();
    }

    private void BuildUI()
    {
        Canvas canvas = gameObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Draws above screen-space overlay canvases with a lower sorting order.
        canvas.sortingOrder = 200;

        CanvasScaler scaler = gameObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        // All sizes and positions below are in 1920x1080 reference units. The 0.5 match scales by
        // a blend of width and height.
        scaler.matchWidthOrHeight = 0.5f;
        gameObject.AddComponent<GraphicRaycaster>();

        // Root fills the screen and is what gets toggled, so the Canvas component itself stays
        // enabled.
        RectTransform rootRect = MakeRect("Root", transform, Vector2.zero, Vector2.zero);
        rootRect.anchorMin = Vector2.zero;
        rootRect.anchorMax = Vector2.one;
        rootRect.offsetMin = rootRect.offsetMax = Vector2.zero;
        root = rootRect.gameObject;

        RectTransform dimRect = MakeRect("Dim", rootRect, Vector2.zero, Vector2.zero);
        dimRect.anchorMin = Vector2.zero;
        dimRect.anchorMax = Vector2.one;
        dimRect.offsetMin = dimRect.offsetMax = Vector2.zero;
        // A full-screen translucent Image is a raycast target by default, so it catches clicks
        // outside the panel.
        dimRect.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.6f);

        RectTransform panel = MakeRect("Panel", rootRect, new Vector2(460f, 720f), Vector2.zero);
        panel.gameObject.AddComponent<Image>().color = PanelColor;

        MakeText("Title", panel, "СЕЙФ", 40, Color.white, new Vector2(400f, 60f), new Vector2(0f, 300f));

        RectTransform displayRect = MakeRect("Display", panel, new Vector2(380f, 100f), new Vector2(0f, 205f));
        displayRect.gameObject.AddComponent<Image>().color = DisplayColor;
        displayText = MakeText("DisplayText", displayRect, "", 64, new Color(0.5f, 1f, 0.6f),
            new Vector2(380f, 100f), Vector2.zero);

        messageText = MakeText("Message", panel, "", 26, ErrorTextColor,
            new Vector2(420f, 40f), new Vector2(0f, 130f));

        Vector2 keySize = new Vector2(110f, 88f);
        // Lays the digits 1-9 out on a 3x3 grid. For example, i=4 gives digit 5 at column 1, row
        // 1, which is position (0, -50), while digit 1 sits at (-125, 50).
        for (int i = 0; i < 9; i++)
        {
            // A per-iteration copy is needed because every lambda would otherwise capture the one
            // shared loop variable i.
            int digit = i + 1;
            int col = i % 3;
            int row = i / 3;
            Vector2 pos = new Vector2((col - 1) * 125f, 50f - row * 100f);
            MakeButton(panel, digit.ToString(), keySize, pos, DigitColor, () => AddDigit(digit));
        }

        // 100 units below the last digit row at -150, keeping the grid's spacing.
        float bottomY = -250f;
        MakeButton(panel, "Сброс", keySize, new Vector2(-125f, bottomY), ClearColor, ClearInput);
        MakeButton(panel, "0", keySize, new Vector2(0f, bottomY), DigitColor, () => AddDigit(0));
        MakeButton(panel, "OK", keySize, new Vector2(125f, bottomY), OkColor, Submit);

        MakeText("Hint", panel, "Enter — OK     Backspace — стереть     Esc — закрыть", 18,
            HintTextColor, new Vector2(440f, 30f), new Vector2(0f, -318f));
    }

    private RectTransform MakeRect(string name, Transform parent, Vector2 size, Vector2 pos)
    {
        RectTransform r = new GameObject(name, typeof(RectTransform)).transform as RectTransform;
        r.SetParent(parent, false);
        r.pivot = new Vector2(0.5f, 0.5f);
        r.anchorMin = r.anchorMax = new Vector2(0.5f, 0.5f);
        r.sizeDelta = size;
        r.anchoredPosition = pos;
        return r;
    }

    private Text MakeText(string name, Transform parent, string content, int fontSize, Color color,
                          Vector2 size, Vector2 pos)
    {
        RectTransform r = MakeRect(name, parent, size, pos);
        Text t = r.gameObject.AddComponent<Text>();
        t.font = font;
        t.text = content;
        t.fontSize = fontSize;
        t.color = color;
        t.alignment = TextAnchor.MiddleCenter;
        t.horizontalOverflow = HorizontalWrapMode.Overflow;
        t.verticalOverflow = VerticalWrapMode.Overflow;
        // Labels would otherwise be raycast targets and take clicks meant for the button
        // underneath.
        t.raycastTarget = false;
        return t;
    }

    private void MakeButton(Transform parent, string label, Vector2 size, Vector2 pos, Color color, Action onClick)
    {
        RectTransform r = MakeRect(label + "_Button", parent, size, pos);
        Image image = r.gameObject.AddComponent<Image>();
        image.color = color;

        Button button = r.gameObject.AddComponent<Button>();
        button.targetGraphic = image;
        // Clearing selection after each click, together with no navigation, keeps a clicked button
        // from staying selected while Update handles Enter itself.
        button.navigation = new Navigation { mode = Navigation.Mode.None };
        ColorBlock colors = button.colors;
        colors.normalColor = Color.white;
        // ColorBlock tints multiply the Image color, so a value above 1 brightens the button on
        // hover.
        colors.highlightedColor = new Color(1.25f, 1.25f, 1.25f, 1f);
        colors.pressedColor = new Color(0.7f, 0.7f, 0.7f, 1f);
        colors.selectedColor = Color.white;
        button.colors = colors;
        button.onClick.AddListener(() =>
        {
            onClick.Invoke();
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
        });

        // Multi-letter labels such as the reset button get a smaller font than digits and "OK".
        int fontSize = label.Length > 2 ? 28 : 40;
        MakeText("Label", r, label, fontSize, Color.white, size, Vector2.zero);
    }

    /// <summary>
    /// A second call while open is ignored. A length of 0 or less becomes 1.
    /// </summary>
    public void Open(int length, string wrongMessage, Func<string, bool> submit, Action<bool> closed)
    {
        if (IsOpen)
            return;

        codeLength = Mathf.Max(1, length);
        wrongCodeMessage = wrongMessage;
        onSubmit = submit;
        onClosed = closed;

        input.Clear();
        SetMessage("");
        RefreshDisplay();

        // Saved before the cursor is unlocked and shown, so Close can put it back.
        savedCursorVisible = Cursor.visible;
        savedLockState = Cursor.lockState;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        root.SetActive(true);
        IsOpen = true;
    }

    /// <summary>
    /// IsOpen is cleared first so a re-entrant call, for example from OnDisable, returns early. The
    /// callback is cleared before it is invoked so it fires once, and a callback that reopens the
    /// keypad keeps its new callbacks.
    /// </summary>
    public void Close(bool success)
    {
        if (!IsOpen)
            return;

        IsOpen = false;
        // root is checked because Close can run from OnDisable while objects are being torn down.
        if (root != null)
            root.SetActive(false);
        if (EventSystem.current != null)
            EventSystem.current.SetSelectedGameObject(null);

        Cursor.lockState = savedLockState;
        Cursor.visible = savedCursorVisible;

        Action<bool> cb = onClosed;
        onClosed = null;
        onSubmit = null;
        cb?.Invoke(success);
    }

    private void Update()
    {
        if (!IsOpen)
            return;

        // Escape is checked before the other keys, so it cancels even if digits or Enter were
        // pressed in the same frame.
        if (EscapePressed())
        {
            Close(false);
            return;
        }

        for (int d = 0; d <= 9; d++)
        {
            if (DigitPressed(d))
            {
                AddDigit(d);
                if (!IsOpen)
                    return;
            }
        }

        if (BackspacePressed())
            Backspace();

        // Checked after the digits, so the last digit and Enter pressed in the same frame submit a
        // complete code.
        if (EnterPressed())
            Submit();
    }

    private void AddDigit(int digit)
    {
        // With codeLength 4, a fifth digit is dropped and the display is left unchanged.
        if (!IsOpen || input.Length >= codeLength)
            return;
        input.Append(digit);
        SetMessage("");
        RefreshDisplay();
    }

    private void Backspace()
    {
        if (input.Length == 0)
            return;
        // Shortening the StringBuilder removes the last entered digit.
        input.Length--;
        SetMessage("");
        RefreshDisplay();
    }

    private void ClearInput()
    {
        input.Clear();
        SetMessage("");
        RefreshDisplay();
    }

    private void Submit()
    {
        if (!IsOpen)
            return;

        // An incomplete entry is neither sent to onSubmit nor cleared. Only a hint is shown.
        if (input.Length < codeLength)
        {
            SetMessage("Введите все цифры кода");
            return;
        }

        if (onSubmit != null && onSubmit(input.ToString()))
        {
            Close(true);
            return;
        }

        // The entry is cleared before the message is set, so the wrong-code text stays visible
        // until the next digit, Backspace or reset clears it.
        input.Clear();
        RefreshDisplay();
        SetMessage(wrongCodeMessage);
    }

    /// <summary>
    /// With codeLength 4 and input "12", the display reads "1 2 _ _".
    /// </summary>
    private void RefreshDisplay()
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < codeLength; i++)
        {
            if (i > 0)
                sb.Append(' ');
            sb.Append(i < input.Length ? input[i] : '_');
        }
        displayText.text = sb.ToString();
    }

    private void SetMessage(string text)
    {
        if (messageText != null)
            messageText.text = text;
    }

    /// <summary>
    /// Reports a press of digit d on either the top row or the numpad, and false when no keyboard
    /// is present.
    /// </summary>
    private static bool DigitPressed(int d)
    {
        Keyboard kb = Keyboard.current;
        if (kb == null)
            return false;
        return kb[DigitKeys[d]].wasPressedThisFrame || kb[PadKeys[d]].wasPressedThisFrame;
    }

    private static bool BackspacePressed()
    {
        return Keyboard.current != null && Keyboard.current.backspaceKey.wasPressedThisFrame;
    }

    private static bool EnterPressed()
    {
        Keyboard kb = Keyboard.current;
        return kb != null && (kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame);
    }

    private static bool EscapePressed()
    {
        return Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame;
    }
}
