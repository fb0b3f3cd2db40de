/*
 * Plays the house scene through scripted steps and checks climbing onto the bed, carrying and
 * placing the box, and hiding under the blanket. Each test builds a fresh Play in a using block so
 * it is disposed at the end. The ToBed and ToBox routes begin from the player's starting spot and
 * facing, so they are run first after construction. Results are read from the screen text, the
 * sound lines that Do returns, component state and positions.
 */
using UnityEngine;
using Xunit;

/// <summary>Jobs 5 (climb), 8 (carry the box) and 16 (hide under the blanket), played in the house.</summary>
public class CarryClimbTests
{
    // From the start: beside the bed's near corner, and beside the box (the player then faces it).
    private static readonly string[] ToBed = { "hold S 0.4", "hold A 0.4" };
    private static readonly string[] ToBox = { "hold S 0.35", "hold D 0.3" };

    /// <summary>
    /// These properties look the object up again on every access, so within each test they resolve
    /// against that run's scene and never hold an object from an earlier Play.
    /// </summary>
    private static CarryableItem Box => Play.Named("Коробка").GetComponent<CarryableItem>();
    private static PlayerController Player => Play.Named("Игрок").GetComponent<PlayerController>();
    private static PlayerInventory Inventory => Play.Named("Игрок").GetComponent<PlayerInventory>();

    [Fact]
    public void SpaceClimbsOntoTheBed()
    {
        using var play = new Play();
        play.Do(ToBed);
        Assert.Contains("SPACE — забраться", play.Screen());
        string sounds = play.Do("press Space", "wait 1.5");
        Assert.Contains("[sound] ClimbAudio: bed_climb", sounds);
        Assert.Contains("[sound] ClimbAudio: bed_creak", sounds);
        Vector3 on = Play.PlayerPosition;
        // Climbing lifts the player to the bed top, with y between 0.5 and 0.6, while x and z stay
        // inside the bed's footprint.
        Assert.InRange(on.y, 0.5f, 0.6f);
        Assert.InRange(on.x, -4f, -2f);
        Assert.InRange(on.z, -3.5f, -2.5f);
    }

    [Fact]
    public void BoxIsCarriedPreviewedCancelledAndPlaced()
    {
        using var play = new Play();
        play.Do(ToBox);
        Assert.Contains("E — Взять", play.Screen());
        play.Do("press E");
        // Taking the box moves it into the inventory and deactivates its scene object, and
        // carrying lowers the speed multiplier to 0.65.
        Assert.Same(Box, Inventory.CarriedItem);
        Assert.False(Box.gameObject.activeSelf);
        Assert.Contains("Несёт: Коробка", play.Screen());
        Assert.Equal(0.65f, Player.SpeedMultiplier, 3);
        Assert.Contains("G — Поставить", play.Screen());

        // After walking forward, the first G opens a placement preview whose ghost sits 0.7 units
        // ahead of the player on z, the direction W walks.
        play.Do("hold W 1", "press G");
        Assert.Contains("G — Подтвердить     Q — Отмена", play.Screen());
        Vector3 ghost = Play.Named("CarryPreview").transform.position;
        Vector3 me = Play.PlayerPosition;
        Assert.Equal(me.z + 0.7f, ghost.z, 1);

        // Q only cancels the preview, so the box is still carried and the put-down prompt returns.
        play.Do("press Q");
        Assert.Contains("G — Поставить", play.Screen());
        Assert.True(Inventory.IsCarrying);

        // The first G reopens the preview and the second confirms it. The box lands where the
        // ghost stood: the player's x, z + 0.7, floor level y 0. The speed multiplier goes back to
        // 1. The player has not moved since me was read, so me still matches.
        play.Do("press G", "press G", "wait 0.5");
        Assert.False(Inventory.IsCarrying);
        Assert.True(Box.gameObject.activeSelf);
        Vector3 box = Box.transform.position;
        Assert.Equal(me.x, box.x, 1);
        Assert.Equal(me.z + 0.7f, box.z, 1);
        Assert.Equal(0f, box.y, 2);
        Assert.Equal(1f, Player.SpeedMultiplier, 3);
        Assert.Contains("Несёт: -", play.Screen());
    }

    [Fact]
    public void BlanketHidesThePlayerAndCalmsFear()
    {
        using var play = new Play();
        // Fear starts at 25 here. After 1 s under the blanket it is already between 15 and 21, so
        // hiding lowers it while it lasts.
        play.Do("menu Тест: добавить 25% страха");
        play.Do(ToBed);
        Assert.Contains("E — Спрятаться под одеяло", play.Screen());
        play.Do("press E", "wait 1");
        var blanket = Play.Find<BlanketHideSpot>();
        var fear = Play.Find<FearController>();
        Assert.True(blanket.IsHiding);
        Assert.Contains("E — выбраться из-под одеяла", play.Screen());
        Assert.Equal(1f, Play.Named("BlanketCanvas").GetComponent<CanvasGroup>().alpha);
        Assert.False(Play.Named("Модель").GetComponent<Renderer>().enabled);
        Assert.InRange(fear.Fear, 15f, 21f);

        // While hidden, movement input is ignored, and over these 4 s fear reaches 0 and stays
        // there.
        Vector3 hidden = Play.PlayerPosition;
        play.Do("hold W 0.5", "wait 4");
        Assert.Equal(hidden, Play.PlayerPosition);
        Assert.Equal(0f, fear.Fear); // fell to zero and did not grow back

        // Leaving shows the model again, clears the blanket overlay and the leave prompt, and W
        // moves the player once more.
        play.Do("press E", "wait 0.5");
        Assert.False(blanket.IsHiding);
        Assert.True(Play.Named("Модель").GetComponent<Renderer>().enabled);
        Assert.Equal(0f, Play.Named("BlanketCanvas").GetComponent<CanvasGroup>().alpha);
        Assert.DoesNotContain("выбраться", play.Screen());
        play.Do("hold W 0.3");
        Assert.NotEqual(hidden, Play.PlayerPosition);
    }

    [Fact]
    public void PlacementNamesWhyTheBoxCannotStand()
    {
        using var play = new Play();
        play.Do(ToBox);
        play.Do("press E");

        // A rug 5 cm high under the spot's far edge, within supportTolerance: the spot is free.
        Vector3 me = Play.PlayerPosition;
        // The rug spans offsets 0.8 to 1.3 on x from the player and rises to 0.05. It therefore
        // covers only the far part of a spot centred about 0.7 ahead.
        var rug = new GameObject("Коврик").AddComponent<BoxCollider>();
        rug.transform.position = me + new Vector3(1.05f, 0.025f, 0f);
        rug.size = new Vector3(0.5f, 0.05f, 1f);
        play.Do("press G");
        Assert.Contains("G — Подтвердить", play.Screen());
        Object.Destroy(rug.gameObject);
        play.Do("press Q");

        // An upright board in the gap between the player and the spot: the spot is free, the way is not.
        var board = new GameObject("Доска").AddComponent<BoxCollider>();
        // The board spans x offsets 0.31 to 0.41, between the player and the spot, and stands 1
        // unit tall.
        board.transform.position = me + new Vector3(0.36f, 0.5f, 0f);
        board.size = new Vector3(0.1f, 1f, 1f);
        play.Do("press G");
        Assert.Contains("Нельзя поставить: мешает преграда", play.Screen());
        // A G while a refusal is shown places nothing, and the box stays carried.
        play.Do("press G");
        Assert.True(Inventory.IsCarrying);
        Object.Destroy(board.gameObject);
        play.Do("press Q");

        // Toward the floor's far edge at z = 6: first the far corners hang over it, then the whole box does.
        play.Do("hold W 2.6", "press G");
        Assert.InRange(Play.PlayerPosition.z, 5.0f, 5.3f);
        Assert.Contains("Нельзя поставить: нет опоры", play.Screen());
        play.Do("hold W 0.2");
        Assert.Contains("Нельзя поставить: нет пола", play.Screen());
        play.Do("press G");
        Assert.True(Inventory.IsCarrying);
        play.Do("press Q");

        // The wall right ahead.
        play.Do("hold D 2", "press G");
        Assert.Contains("Нельзя поставить: место занято", play.Screen());
        play.Do("press G");
        Assert.True(Inventory.IsCarrying);
        Assert.False(Box.gameObject.activeSelf);
    }

    [Fact]
    public void NoClimbingWhileCarryingThenTheBoxIsClimbed()
    {
        using var play = new Play();
        play.Do(ToBox);
        // While carrying, the player is within reach of the bed, yet there is no climb prompt,
        // Space plays no climb sound and y stays near the floor.
        play.Do("press E", "hold A 1.2");
        Assert.InRange(Play.PlayerPosition.x, -2f, -1.6f); // within reach of the bed
        Assert.DoesNotContain("SPACE — забраться", play.Screen());
        Assert.DoesNotContain("[sound] ClimbAudio", play.Do("press Space", "wait 1.5"));
        Assert.InRange(Play.PlayerPosition.y, -0.01f, 0.2f);

        // Once the box is put down next to the bed it becomes climbable itself: Space plays
        // box_climb and leaves the player above the box's x at height 0.5–0.6.
        play.Do("press G", "press G", "wait 0.5");
        Assert.False(Inventory.IsCarrying);
        Assert.Contains("SPACE — забраться", play.Screen());
        Assert.Contains("[sound] ClimbAudio: box_climb", play.Do("press Space", "wait 1.5"));
        Vector3 box = Box.transform.position;
        Assert.Equal(box.x, Play.PlayerPosition.x, 1);
        Assert.InRange(Play.PlayerPosition.y, 0.5f, 0.6f);
    }

    [Fact]
    public void BlanketIgnoresQuickPresses()
    {
        using var play = new Play();
        play.Do(ToBed);
        var blanket = Play.Find<BlanketHideSpot>();
        // The second E comes 0.3 s after entering, so it is ignored. At 0.8 s a press leaves, and
        // the prompt to hide again stays hidden until the re-entry delay has passed.
        play.Do("press E", "wait 0.3", "press E");
        Assert.True(blanket.IsHiding); // under minHideSeconds, E does not leave

        play.Do("wait 0.5", "press E", "wait 0.1");
        Assert.False(blanket.IsHiding);
        Assert.DoesNotContain("E — Спрятаться под одеяло", play.Screen());
        play.Do("press E");
        Assert.False(blanket.IsHiding); // re-entry waits 0.5 s after leaving

        play.Do("wait 0.5");
        Assert.Contains("E — Спрятаться под одеяло", play.Screen());
        play.Do("press E");
        Assert.True(blanket.IsHiding);
    }
}
