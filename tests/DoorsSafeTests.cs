/*
 * Plays the path from the bedroom to the garage: pick up a battery, open the safe with the code 1
 * 2 0 4 by keyboard or by clicked buttons, take the garage key, open the locked door and walk
 * through the doorway. The routes ToSafe, TypeCode and TakeAllToDoor are chained in that order,
 * and each one relies on where the one before left the player. TypeCode needs the player facing
 * the safe, and TakeAllToDoor needs the safe open. Some tests move scene objects, set fields or
 * add keys directly to set up their case.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>Interaction, pick-ups, the locked door, room changes, the safe, the riddle note and the controls panel.</summary>
public class DoorsSafeTests
{
    // From the start: up to the safe, facing it.
    private static readonly string[] ToSafe = { "hold W 0.45", "hold A 1", "hold W 0.3" };
    // From the start: onto the battery, then along to the safe, facing it.
    private static readonly string[] BatteryThenSafe = { "hold W 0.45", "hold D 0.45", "press E", "hold A 1.55", "hold W 0.3" };
    /// <summary>
    /// E opens the keypad and the four digits plus Enter submit the code. The closing wait of 1 s
    /// comes before any next route begins.
    /// </summary>
    private static readonly string[] TypeCode = { "press E", "press Digit1", "press Digit2", "press Digit0", "press Digit4", "press Enter", "wait 1" };
    // From the opened safe: both things in it taken, then to the garage door, facing it.
    private static readonly string[] TakeAllToDoor = { "press E", "wait 0.2", "press E", "hold S 0.78", "hold D 2.5" };

    /// <summary>
    /// Finds the scene object by name and returns its component of type T.
    /// </summary>
    private static T Of<T>(string name) where T : Component => Play.Named(name).GetComponent<T>();

    [Fact]
    public void Interaction_PromptsTheThingInViewAndEActs()
    {
        using var play = new Play();
        play.Do("hold W 0.45", "hold D 0.45");
        Assert.Contains("E — Подобрать", play.Screen());
        // Turning away clears every E prompt. The short W that follows turns the player back so E
        // picks the battery up.
        play.Do("hold S 0.3");                       // turned away: nothing in view
        Assert.DoesNotContain("E — ", play.Screen());
        play.Do("hold W 0.1", "press E");
        Assert.False(Play.Named("Батарейка").activeSelf);
        play.Do("hold S 0.4", "hold D 1");
        Assert.Contains("E — Заперто (нужен ключ)", play.Screen());
        play.Do("press E");
        Assert.Contains("Заперто. Нужно найти ключ", play.Screen());
    }

    [Fact]
    public void Pickup_BatteryKeyAndCarriedShowInTheInventoryLine()
    {
        using var play = new Play();
        play.Do("hold W 0.45", "hold D 0.45", "press E");
        Assert.Contains("Батарейки: 1", play.Screen());
        // Typing the code by keyboard opens the safe. Taking both items adds the Garage key and
        // raises the battery count to 2.
        play.Do("hold A 1.55", "hold W 0.3");
        play.Do(TypeCode);
        play.Do("press E", "wait 0.2", "press E");
        string screen = play.Screen();
        Assert.Contains("Ключи: Garage", screen);
        Assert.Contains("Батарейки: 2", screen);
        Assert.True(Play.Find<PlayerInventory>().HasKey(KeyId.Garage));
        play.Do("hold D 1.6", "hold S 1", "press E");
        Assert.Contains("Несёт: Коробка", play.Screen());
    }

    [Fact]
    public void LockedDoor_RefusedWithoutKey_SwingsOpenWithIt()
    {
        using var play = new Play();
        var door = Of<LockedDoor>("Дверь в гараж");
        // Without the key, E on the door plays door_locked, the door stays shut and the doorway
        // object stays inactive.
        string said = play.Do("hold D 1.3", "press E");
        Assert.Contains("[sound] DoorAudio: door_locked", said);
        Assert.False(door.IsOpen);
        Assert.False(Play.Named("Проход в гараж").activeSelf);

        // Walking back and waiting returns the player close to the start, where ToSafe expects to
        // begin.
        play.Do("hold A 1.25", "wait 0.5");
        play.Do(ToSafe);
        play.Do(TypeCode);
        play.Do(TakeAllToDoor);
        Assert.Contains("E — Открыть", play.Screen());
        said = play.Do("press E", "wait 0.3");
        Assert.Contains("[sound] DoorAudio: door_open", said);
        // At 0.3 s the leaf is mid-swing (1°–89°) and the doorway is still inactive. Only after
        // the swing completes at 90° does the door count as open and the doorway activate.
        float halfway = Play.Named("Створка").transform.localEulerAngles.y;
        Assert.InRange(halfway, 1f, 89f);
        Assert.False(Play.Named("Проход в гараж").activeSelf);
        play.Do("wait 0.6");
        Assert.True(door.IsOpen);
        Assert.Equal(90f, Play.Named("Створка").transform.localEulerAngles.y, 1);
        Assert.True(Play.Named("Проход в гараж").activeSelf);
    }

    [Fact]
    public void RoomChange_FadesMovesToSpawnAndSwitchesCamera()
    {
        using var play = new Play();
        play.Do(ToSafe);
        play.Do(TypeCode);
        play.Do(TakeAllToDoor);
        play.Do("press E", "wait 1");
        var curtain = Play.Named("Затемнение").GetComponent<CanvasGroup>();
        // Stepping into the opened doorway starts the room change: the curtain goes dark and
        // controls lock. After 0.45 s the player stands at the garage spawn (17, 0.05, 0) while
        // the curtain fades in. After 0.6 s more it is clear, the room is the garage, the camera
        // has moved and walking works.
        string said = play.Do("hold D 0.4");
        Assert.True(curtain.alpha > 0.5f);
        Assert.True(Play.Find<PlayerController>().IsControlLocked);
        said += play.Do("wait 0.45");
        Assert.Equal(new Vector3(17f, 0.05f, 0f), Play.PlayerPosition);
        Assert.InRange(curtain.alpha, 0.05f, 0.95f);                // fading in
        said += play.Do("wait 0.6");
        Assert.Contains("[sound] DoorAudio: doorway_steps", said);
        Assert.Equal(0f, curtain.alpha);
        Assert.Equal("Гараж", Play.Find<RoomManager>().CurrentRoom.name);
        Assert.Equal(new Vector3(20f, 9f, -11f), Camera.main.transform.position);
        play.Do("hold D 0.5");
        Assert.True(Play.PlayerPosition.x > 18f);
    }

    [Fact]
    public void Safe_ButtonsOpenItWithTheRiddleCode()
    {
        using var play = new Play();
        play.Do(ToSafe);
        play.Do("press E");
        Assert.Contains("СЕЙФ", play.Screen());
        // Each click hits the centre of a keypad button. The display shows the digits entered so
        // far, separated by spaces.
        foreach (string button in new[] { "1_Button", "2_Button", "0_Button", "4_Button" })
            Click(play, button);
        Assert.Contains("1 2 0 4", play.Screen());
        Click(play, "OK_Button");
        var safe = Of<Safe>("Сейф");
        Assert.True(safe.IsOpen);
        string screen = play.Screen();
        Assert.Contains("Сейф открылся", screen);
        Assert.DoesNotContain("СЕЙФ", screen);
        Assert.True(Play.Named("Ключ от гаража").activeInHierarchy);
        Assert.True(Play.Named("Батарейка в сейфе").activeInHierarchy);
        // Opening the safe closes the keypad, unlocks control and reveals the key and the battery
        // inside.
        Assert.False(Play.Find<PlayerController>().IsControlLocked);
    }

    [Fact]
    public void RiddleNote_ShowsWithFirstBattery_HidesAfter15s_ToggledByI_GoneOnceSafeOpen()
    {
        using var play = new Play();
        Assert.DoesNotContain("Загадки братишки", play.Do("press I", "wait 0.5", "screen"));
        play.Do("hold W 0.45", "hold D 0.45", "press E", "wait 0.5");
        Assert.Contains("Загадки братишки", play.Screen());
        // The note appears with the first battery. It is still shown 14.5 s after the pickup and
        // gone 15.5 s after it.
        play.Do("wait 14");
        Assert.Contains("Загадки братишки", play.Screen());
        play.Do("wait 1");
        Assert.DoesNotContain("Загадки братишки", play.Screen());
        Assert.Contains("Загадки братишки", play.Do("press I", "wait 0.5", "screen"));
        Assert.DoesNotContain("Загадки братишки", play.Do("press I", "wait 0.5", "screen"));
        play.Do("press I", "hold A 1.55", "hold W 0.3");
        play.Do(TypeCode);
        Assert.DoesNotContain("Загадки братишки", play.Screen());
        Assert.DoesNotContain("Загадки братишки", play.Do("press I", "wait 0.5", "screen"));
    }

    [Fact]
    public void ControlsPanel_ShowsTheIRowOnlyWhileTheNoteIsAvailable()
    {
        using var play = new Play();
        string screen = play.Screen();
        Assert.Contains("Управление", screen);
        Assert.Contains("Взаимодействие", screen);
        // The hint row for the safe appears in the controls panel once the first battery is picked
        // up and disappears once the safe opens.
        Assert.DoesNotContain("Подсказка к сейфу", screen);
        play.Do(BatteryThenSafe);
        Assert.Contains("Подсказка к сейфу", play.Screen());
        play.Do(TypeCode);
        Assert.DoesNotContain("Подсказка к сейфу", play.Screen());
    }

    [Fact]
    public void Keypad_ShortWrongBackspaceResetAndEscape()
    {
        using var play = new Play();
        play.Do(ToSafe);
        // Enter with only two digits is refused with a message to enter all digits.
        play.Do("press E", "press Digit1", "press Digit2", "press Enter");
        Assert.Contains("Введите все цифры кода", play.Screen());
        // Backspace removes the 7, and a numpad 0 counts like a top-row digit, leaving "1 2 0 _".
        play.Do("press Digit7", "press Backspace", "press Numpad0");
        Assert.Contains("1 2 0 _", play.Screen());
        // The wrong code 1 2 0 5 is refused and the entry is cleared. The reset button clears a
        // partial entry the same way.
        play.Do("press Digit5", "press Enter");
        string screen = play.Screen();
        Assert.Contains("Неверный код", screen);
        Assert.Contains("_ _ _ _", screen);
        play.Do("press Digit3");
        Click(play, "Сброс_Button");
        Assert.Contains("_ _ _ _", play.Screen());
        // Escape closes the keypad without opening the safe, unlocks control and leaves the key
        // hidden, and the prompt to enter the code returns.
        play.Do("press Escape");
        Assert.DoesNotContain("СЕЙФ", play.Screen());
        Assert.False(Of<Safe>("Сейф").IsOpen);
        Assert.False(Play.Find<PlayerController>().IsControlLocked);
        Assert.False(Play.Named("Ключ от гаража").activeInHierarchy);
        Assert.Contains("E — Ввести код", play.Screen());
    }

    [Fact]
    public void LockedDoorAndLockedDoorway_RefuseWithoutTheKey()
    {
        // Without going through the menu, the fields can be changed before Start. The waits and
        // key presses played next are then needed before the route can begin.
        using var play = new Play(throughMenu: false);
        // Locks the doorway and unlocks the door before Start, as the inspector would.
        House.Set(Of<RoomTransition>("Проход в гараж"), "requiresKey", true);
        House.Set(Of<LockedDoor>("Дверь в гараж"), "needsKey", false);
        play.Do("wait 0.5", "press Enter", "wait 2", "press Space", "wait 4", "press Enter", "wait 2");
        // With needsKey off, E opens the door without a key. Entering the locked doorway then
        // plays doorway_locked, shows the locked message and keeps the player in the bedroom at x
        // < 8.
        play.Do("hold D 1.3", "press E", "wait 1");
        string said = play.Do("hold D 0.4", "wait 0.5");
        Assert.Contains("[sound] DoorAudio: doorway_locked", said);
        Assert.Contains("Заперто. Нужно найти ключ", play.Screen());
        Assert.True(Play.PlayerPosition.x < 8f);
        said = play.Do("hold A 0.3", "hold D 0.4");   // out and in again within the message cooldown
        Assert.DoesNotContain("doorway_locked", said);

        // The key is added directly, and 1.5 s are waited before re-entering so the message
        // cooldown has passed. This time the doorway plays doorway_unlock and moves the player
        // into the garage at x > 15.
        Play.Find<PlayerInventory>().AddKey(KeyId.Garage);
        said = play.Do("wait 1.5", "hold A 0.3", "hold D 0.4", "wait 1.5");
        Assert.Contains("[sound] DoorAudio: doorway_unlock", said);
        Assert.True(Play.PlayerPosition.x > 15f);
    }

    [Fact]
    public void RoomChange_RefusedDuringTheCooldown()
    {
        using var play = new Play();
        play.Do(ToSafe);
        play.Do(TypeCode);
        play.Do(TakeAllToDoor);
        play.Do("press E", "wait 1", "hold D 0.3");
        var player = Play.Find<PlayerController>();
        while (player.IsControlLocked) play.Do("wait 0.016");
        Assert.False(Play.Find<RoomManager>().CanStartTransition);
        // A doorway entered during the cooldown changes nothing, so the room is still the garage.
        player.Teleport(new Vector3(14.5f, 0.05f, 0f), Quaternion.identity);  // into the doorway back
        play.Do("wait 0.5");
        Assert.Equal("Гараж", Play.Find<RoomManager>().CurrentRoom.name);
        // Leaving and entering again after the cooldown changes the room back to the bedroom and
        // places the player at its spawn (4.5, 0.05, 0).
        play.Do("hold D 0.5", "hold A 1", "wait 1.5");                  // out and in after it
        Assert.Equal("Спальня", Play.Find<RoomManager>().CurrentRoom.name);
        Assert.Equal(new Vector3(4.5f, 0.05f, 0f), Play.PlayerPosition);
    }

    [Fact]
    public void Interaction_SkipsWhatIsBehindAWallAndAKeyAlreadyHeld()
    {
        using var play = new Play();
        play.Do("hold W 0.55", "hold D 1.35", "wait 0.3");
        Vector3 at = Play.PlayerPosition;
        // With the battery on the player's line at x 5.85 it is prompted. At x 6.5, past the wall,
        // it is not, so a thing hidden by a wall gets no prompt.
        Play.Named("Батарейка").transform.position = new Vector3(5.85f, 0f, at.z);
        Assert.Contains("E — Подобрать", play.Do("wait 0.1", "screen"));
        Play.Named("Батарейка").transform.position = new Vector3(6.5f, 0f, at.z);   // behind the wall
        Assert.DoesNotContain("E — ", play.Do("wait 0.1", "screen"));

        var inventory = Play.Find<PlayerInventory>();
        // With the Garage key already held, the key in the safe offers no prompt (null), and
        // Interact leaves it active in the scene.
        inventory.AddKey(KeyId.Garage);
        play.Do("hold A 2.6", "hold W 0.25");
        play.Do(TypeCode);
        var key = Of<ItemPickup>("Ключ от гаража");
        Assert.Null(key.GetPrompt(inventory));
        key.Interact(inventory);
        Assert.True(key.gameObject.activeSelf);
    }

    /// <summary>A left click at the centre of the named keypad button.</summary>
    private static void Click(Play play, string button)
    {
        Rect r = ((RectTransform)Play.Named(button).transform).GetScreenRect();
        // Invariant formatting writes the float coordinates with a dot as decimal separator
        // whatever the machine's culture.
        play.Do(FormattableString.Invariant($"click {r.x + r.width / 2} {r.y + r.height / 2}"));
    }
}
