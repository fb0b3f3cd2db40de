/*
 * Plays the game through Play and checks, from the printed screen text and the live scene objects,
 * the fear meter, the hand light's drain and recharge, both kinds of game over and their restarts,
 * the battery ending, the storm ambience, and the context-menu test commands. Each test builds a
 * fresh Play, drives it with key, wait, click and menu commands, then asserts on fields,
 * components or screen text. The static properties query the scene on every read, so after a
 * restart or scene reload they return the current objects.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

/// <summary>Fear, the night light, game over, the ending, the ambience and the test menu (jobs 15, 17-21).</summary>
public class FearLightEndingTests
{
    private static FearController Fear => Play.Find<FearController>();
    private static PlayerNightLight NightLight => Play.Find<PlayerNightLight>();
    private static GameOverManager GameOver => Play.Find<GameOverManager>();
    /// <summary>
    /// The true argument also finds the Light while it is inactive.
    /// </summary>
    private static Light HandLight => Play.Named("Ночник игрока").GetComponentInChildren<Light>(true);
    private static Light RoomLamp => Play.Named("Лампа").GetComponentInChildren<Light>(true);
    private static Color FillColor => Play.Named("Fill").GetComponent<Image>().color;
    /// <summary>
    /// Each menu string runs a context-menu command. TheContextMenuTestCommands shows their
    /// effects: fear set to 95, fear raised by 25, charge emptied to depletion, and the ending
    /// started.
    /// </summary>
    private const string MaxFear = "menu Тест: поставить страх 95%";
    private const string Add25 = "menu Тест: добавить 25% страха";
    private const string LightOut = "menu Тест: разрядить до 0%";
    private const string EndNow = "menu Тест: запустить концовку сейчас";

    /// <summary>Picks up the bedroom battery, then opens the safe with 1204 and takes its battery and key.</summary>
    private static void BedroomAndSafe(Play play) => play.Do("hold W 0.45", "hold D 0.45", "press E", "wait 0.2",
        "hold A 1.35", "hold W 0.25", "press E", "press Digit1", "press Digit2", "press Digit0", "press Digit4",
        "press Enter", "wait 1.5", "press E", "wait 0.2", "press E", "wait 0.2");

    [Fact]
    public void FearGrowsByItselfAndTheBarPulsesWhenHigh()
    {
        using var play = new Play();
        play.Do("wait 10");
        // Ten seconds of idle fear growth must land between 1.8 and 2.4, roughly 0.2 per second,
        // and the screen rounds it to 2%.
        Assert.InRange(Fear.Fear, 1.8f, 2.4f);
        Assert.Contains("2%", play.Screen());
        // At low fear the fill's red channel stays within 0.01 over a quarter second, but at 95%
        // it must swing by more than 0.1.
        float calm = FillColor.r;
        play.Do("wait 0.25");
        Assert.Equal(calm, FillColor.r, 0.01f);

        play.Do(MaxFear, "wait 1.5");
        Assert.Contains("95%", play.Screen());
        // The bar's width follows fear as a fraction, so 95% fear puts the right anchor at 0.95.
        Assert.Equal(0.95f, Play.Named("Fill").GetComponent<RectTransform>().anchorMax.x, 0.01f);
        float pulse = FillColor.r;
        play.Do("wait 0.25");
        Assert.True(Math.Abs(pulse - FillColor.r) > 0.1f, "no pulse");
    }

    [Fact]
    public void NightLightDrainsFlickersRechargesAndTheRoomLampTogglesNearby()
    {
        using var play = new Play();
        float full = HandLight.intensity, lowest = full;
        // 1200 frames of 0.0167 s come to about 20 s, and every frame's intensity is checked so a
        // short flicker is not missed.
        for (int i = 0; i < 1200; i++)
        {
            play.Do("wait 0.0167");
            lowest = Math.Min(lowest, HandLight.intensity);
        }
        // Twenty seconds take the charge from 100 to between 91 and 93. Intensity scales with
        // charge at full 1.5, so it must be 1.5 × 0.91 to 1.5 × 0.93.
        Assert.InRange(NightLight.Charge, 91f, 93f);
        Assert.InRange(HandLight.intensity, 1.5f * 0.91f, 1.5f * 0.93f);
        Assert.True(lowest < 0.9f, "no flicker in 20 s");

        play.Do("menu Тест: разрядить до 15%", "wait 1");
        // At 15% charge, 1.5 × 0.15 is 0.225, and one second of drain pulls it slightly lower.
        Assert.InRange(HandLight.intensity, 0.2f, 0.23f);
        play.Do("press F", "wait 0.5");
        Assert.False(RoomLamp.enabled);
        // Picking up the bedroom battery refills the charge to nearly 100.
        play.Do("hold W 0.45", "hold D 0.45", "press E", "wait 1");
        Assert.InRange(NightLight.Charge, 99.5f, 100f);
        Assert.InRange(HandLight.intensity, 1.45f, 1.5f);

        // After a further step forward, F switches the lamp on at 1.5, and a second F switches it
        // off again.
        play.Do("hold W 0.45", "press F", "wait 0.5");
        Assert.True(RoomLamp.enabled);
        Assert.Equal(1.5f, RoomLamp.intensity, 0.01f);
        play.Do("press F", "wait 0.5");
        Assert.False(RoomLamp.enabled);
    }

    [Fact]
    public void GameOverAtFullFearOrAfterTheBlackoutAndRAndEnterAndTheButtonRestart()
    {
        using var play = new Play();
        play.Do(LightOut, "wait 1");
        // One second after the light dies the countdown reads 4.5, so 4.6 more seconds carry it
        // past zero.
        Assert.Contains("Ночник погас! Найди батарейку: 4.5", play.Screen());
        play.Do("wait 4.6");
        string screen = play.Screen();
        Assert.Contains("ИГРА ОКОНЧЕНА", screen);
        Assert.Contains("Без света тьма добралась до тебя", screen);
        play.Do("press R", "wait 0.5");
        Assert.DoesNotContain("ИГРА ОКОНЧЕНА", play.Screen());
        Assert.False(NightLight.IsDepleted);

        // 95 plus 25 goes past the maximum, which ends the game by fear.
        play.Do(MaxFear, Add25, "wait 1");
        Assert.Contains("Страх поглотил тебя", play.Screen());
        play.Do("press Enter", "wait 0.5");
        Assert.DoesNotContain("ИГРА ОКОНЧЕНА", play.Screen());
        Assert.True(Fear.Fear < 1f);

        // Clicking at 960,430 must clear the game-over screen, and walking forward afterward
        // proves the player has control again.
        play.Do(MaxFear, Add25, "wait 1", "click 960 430", "wait 0.5", "hold W 0.5");
        Assert.DoesNotContain("ИГРА ОКОНЧЕНА", play.Screen());
        Assert.True(Play.PlayerPosition.z > 1f);
    }

    [Fact]
    public void CollectingEveryBatteryEndsTheGameAndEnterPlaysAgainFromTheMenu()
    {
        using var play = new Play();
        BedroomAndSafe(play);
        // After this route the count reads 2 and the ending has not begun. The next pickup starts
        // it.
        play.Do("hold S 0.68", "hold D 2.2", "press E", "wait 1.5", "hold D 1", "wait 1");
        Assert.Contains("Батарейки: 2", play.Screen());
        Assert.False(Play.Find<EndingUI>().IsEnding);

        play.Do("hold D 1.1", "hold W 0.4", "press E", "wait 5");
        Assert.True(Play.Find<EndingUI>().IsEnding);
        string typing = play.Screen();
        Assert.Contains("Несмотря на страх", typing);
        // Five seconds in, the ending text is still typing, so its last words are missing until
        // eight seconds later.
        Assert.DoesNotContain("возвращения родителей.", typing);
        play.Do("wait 8");
        Assert.Contains("возвращения родителей.", play.Screen());
        Assert.Contains("Нажмите Enter, чтобы сыграть снова", play.Screen());
        play.Do("press Enter", "wait 1");
        Assert.Contains("Начать", play.Screen());
    }

    [Fact]
    public void StormRainSoundsStepsDustLookAndGlowingPickups()
    {
        // Stays in the menu so the rain can be measured at its quiet menu volume first.
        using var play = new Play(throughMenu: false);
        AudioSource rain = Play.Named("RainAudio").GetComponent<AudioSource>();
        play.Do("wait 0.5");
        Assert.True(rain.isPlaying && rain.volume > 0.03f && rain.volume < 0.2f);
        // Repeats Play's own menu-and-intro sequence, after which the rain must reach 0.45.
        play.Do("wait 0.5", "press Enter", "wait 2", "press Space", "wait 4", "press Enter", "wait 2");
        Assert.Equal(0.45f, rain.volume, 0.001f);

        Light window = Play.Named("Окно").GetComponent<Light>();
        Material glass = Play.Named("Стекло").GetComponent<Renderer>().sharedMaterial;
        bool flashed = false, glowed = false;
        string heard = "";
        // Runs up to 6000 frames (about 100 s), stopping early once a flash and a thunder line
        // have both been seen. Output is accumulated because the thunder may print on any frame.
        for (int i = 0; i < 6000 && !(flashed && heard.Contains("ThunderAudio")); i++)
        {
            heard += play.Do("wait 0.0167");
            flashed |= window.enabled && window.intensity > 5f;
            glowed |= glass.GetColor("_EmissionColor").b > 0.5f;
        }
        Assert.True(flashed && glowed, "no window flash");
        Assert.Contains("[sound] ThunderAudio: thunder", heard);
        Assert.Contains("[sound] One shot audio:", heard);

        // Nearly ten seconds of back-and-forth walking must produce both footstep and creak
        // sounds.
        string walk = play.Do("hold W 1.1", "hold S 2.2", "hold W 2.2", "hold S 2.2", "hold W 2.2");
        Assert.Contains("[sound] FootstepAudio: step", walk);
        Assert.Contains("[sound] CreakAudio: creak", walk);

        GameObject dust = Play.Named("Dust");
        Assert.Same(Camera.main.transform, dust.transform.parent);
        Assert.Equal(15f, dust.GetComponent<ParticleSystem>().emission.rateOverTime.constant);
        Assert.True(Camera.main.GetUniversalAdditionalCameraData().renderPostProcessing);
        Assert.True(Play.Named("PostFX").GetComponent<UnityEngine.Rendering.Volume>().profile.TryGet(out Bloom _));

        Material battery = Play.Named("Батарейка").GetComponent<Renderer>().sharedMaterial;
        Color glow = battery.GetColor("_EmissionColor");
        // The pickup's emission colour changes within half a second, so its glow is animated, not
        // fixed.
        play.Do("wait 0.5");
        Assert.True(battery.IsKeywordEnabled("_EMISSION"));
        Assert.NotEqual(glow, battery.GetColor("_EmissionColor"));
    }

    [Fact]
    public void TheContextMenuTestCommands()
    {
        using var play = new Play();
        float fear = Fear.Fear;
        play.Do(Add25);
        Assert.Equal(fear + 25f, Fear.Fear, 0.01f);
        play.Do(MaxFear);
        Assert.Equal(95f, Fear.Fear, 0.01f);
        play.Do("menu Тест: сбросить страх в 0");
        Assert.Equal(0f, Fear.Fear);

        play.Do("menu Тест: разрядить до 15%");
        Assert.Equal(15f, NightLight.Charge);
        // Waits a second before forcing a flicker, and the first flicker frame must drop below
        // 0.2.
        play.Do("wait 1", "menu Тест: мерцание сейчас", "wait 0.0167");
        Assert.True(HandLight.intensity < 0.2f, "the flicker's first step is dark");
        play.Do(LightOut);
        Assert.True(NightLight.IsDepleted);
        play.Do("menu Тест: зарядить до 100%");
        Assert.Equal(100f, NightLight.Charge);

        play.Do("menu Тест: ударить молнией сейчас", "wait 0.05");
        Assert.True(Play.Named("Окно").GetComponent<Light>().enabled);
        Assert.Contains("[sound] CreakAudio: creak", play.Do("menu Тест: скрип пола сейчас"));
        play.Do(EndNow, "wait 5.5");
        Assert.True(Play.Find<EndingUI>().IsEnding);
        Assert.Contains("Несмотря на страх", play.Screen());
    }

    [Fact]
    public void BatteryCancelsTheBlackoutAndFearWinsOnTheSameFrame()
    {
        using var play = new Play();
        // Three seconds into the countdown the bedroom battery is picked up, and that cancels the
        // countdown.
        play.Do(LightOut, "wait 3", "hold W 0.45", "hold D 0.45", "press E", "wait 0.5");
        Assert.False(GameOver.IsBlackoutCountdown);
        Assert.DoesNotContain("Ночник погас", play.Screen());
        // A second drain shows 4.5 again after one second, so the pickup reset the timer instead
        // of pausing it.
        play.Do(LightOut, "wait 1");
        Assert.Contains("Ночник погас! Найди батарейку: 4.5", play.Screen());

        while (GameOver.BlackoutTimeLeft > 1.5f / 60f) play.Do("wait 0.0167");
        play.Do(MaxFear, Add25, "wait 0.0167");
        Assert.True(GameOver.IsGameOver);
        Assert.Equal(GameOverManager.GameOverReason.Fear, GameOver.Reason);
    }

    [Fact]
    public void RestartReloadsTheSceneAndOnlyTheEndingShowsTheMenuAgain()
    {
        using var play = new Play();
        // Holds the old component. After R it compares equal to null, which shows the scene was
        // reloaded, not merely reset.
        FearController before = Fear;
        play.Do(MaxFear, Add25, "wait 1");
        // Game over freezes time at scale 0, and the restart returns it to 1.
        Assert.Equal(0f, Time.timeScale);
        play.Do("press R", "wait 1");
        Assert.True(before == null);
        Assert.Equal(1f, Time.timeScale);
        Assert.DoesNotContain("Начать", play.Screen());

        // With the ending running, pushing fear past the maximum does not cause a game over.
        play.Do(EndNow, MaxFear, Add25, "wait 13");
        Assert.False(GameOver.IsGameOver);
        play.Do("press Enter", "wait 1");
        Assert.Contains("Начать", play.Screen());

        play.Do("press Enter", "wait 2", "press Space", "wait 4", "press Enter", "wait 2");
        // Switching showMenuOnReplay off makes Enter after the ending skip the menu and leave the
        // ending.
        House.Set(Play.Find<EndingUI>(), "showMenuOnReplay", false);
        play.Do(EndNow, "wait 13", "press Enter", "wait 1");
        Assert.DoesNotContain("Начать", play.Screen());
        Assert.False(Play.Find<EndingUI>().IsEnding);
    }
}
