using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Jobs 1-4, 11 and 22: the menu and intro, walking, jumping, falling off, the room camera, the debug overlays.</summary>
public class MovementTests
{
    private static PlayerController Player => Play.Find<PlayerController>();
    private static float Yaw => Play.Named("Игрок").transform.eulerAngles.y;
    private static float Speed => Play.Named("Игрок").GetComponent<Rigidbody>().linearVelocity.magnitude;

    /// <summary>Runs single frames (waiting, or as the frame command says) until the condition holds.</summary>
    private static void FramesUntil(Play play, Func<bool> condition, string frame = "wait 0.01")
    {
        for (int i = 0; i < 300 && !condition(); i++) play.Do(frame);
        Assert.True(condition());
    }

    [Fact]
    public void MenuAndIntroHandOverControl()
    {
        using var play = new Play(throughMenu: false);
        Assert.Contains("Начать", play.Screen());
        play.Do("wait 0.5", "click 960 540", "wait 2");
        string typing = play.Screen();
        Assert.Contains("Вы — шестилетний", typing);
        Assert.DoesNotContain("пока не вернутся родители.", typing);

        // A press shows the whole text; the player cannot move while the intro runs.
        play.Do("press Space", "hold W 1");
        Assert.Contains("пока не вернутся родители.", play.Screen());
        Assert.Equal(0f, Play.PlayerPosition.z, 3);
        play.Do("wait 3");
        Assert.Contains("Нажмите, чтобы продолжить", play.Screen());

        play.Do("press Enter", "wait 2", "hold W 0.5");
        Assert.True(Play.PlayerPosition.z > 1f);
        Assert.DoesNotContain("Нажмите, чтобы продолжить", play.Screen());
    }

    [Fact]
    public void MenuIgnoresAPressRightAfterLoading()
    {
        using var play = new Play(throughMenu: false);
        play.Do("wait 0.05", "press Enter", "wait 1.5");
        string screen = play.Screen();
        Assert.Contains("Начать", screen);
        Assert.DoesNotContain("Вы — шестилетний", screen);
    }

    [Fact]
    public void WalkSprintTurnAndFaceTheCursor()
    {
        using var play = new Play();
        // The bedroom camera looks along +z, so D walks to +x, and the player turns that way.
        play.Do("hold D 0.5");
        Assert.True(Play.PlayerPosition.x > 1.5f);
        Assert.Equal(0f, Play.PlayerPosition.z, 2);
        Assert.InRange(Yaw, 89f, 91f);
        Assert.Equal(4f, Speed, 2);

        play.Do("hold A LeftShift 0.5");
        Assert.Equal(6.5f, Speed, 2);
        Assert.InRange(Yaw, 269f, 271f);

        // Holding the right button the player faces the cursor, here on the right of the screen.
        play.Do("wait 0.5", "mouse 1800 540", "hold RightButton 0.5");
        Assert.InRange(Yaw, 60f, 100f);
    }

    [Fact]
    public void MovementFollowsTheRoomCameraAndStepsComeEveryStride()
    {
        using var play = new Play();
        // Turned to look along +x, W walks to +x.
        Play.Named("Спальня").transform.rotation = Quaternion.Euler(40f, 90f, 0f);
        play.Do("hold W 0.3");
        Assert.True(Play.PlayerPosition.x > 0.7f);
        Assert.Equal(0f, Play.PlayerPosition.z, 2);

        // Back to the room's own view: W and A together walk no faster than W alone.
        Play.Named("Спальня").transform.rotation = Quaternion.Euler(40f, 0f, 0f);
        play.Do("wait 0.5");
        Vector3 start = Play.PlayerPosition;
        string walked = play.Do("hold W A 0.8");
        Assert.Equal(4f, Speed, 2);
        walked += play.Do("wait 0.5");
        float distance = (Play.PlayerPosition - start).magnitude;
        // The first step comes after 0.36 m, then one every 0.9 m.
        int steps = Regex.Matches(walked, @"\[sound\] FootstepAudio").Count;
        Assert.Equal((int)((distance - 0.36f) / 0.9f) + 1, steps);
    }

    [Fact]
    public void SpaceJumpsAndLands()
    {
        using var play = new Play();
        var jumps = 0;
        Player.onJump.AddListener(() => jumps++);
        play.Do("hold Space 0.3");
        Assert.False(Player.IsGrounded);
        Assert.True(Play.PlayerPosition.y > 1f);
        play.Do("wait 1");
        Assert.True(Player.IsGrounded);
        Assert.InRange(Play.PlayerPosition.y, 0f, 0.12f);
        Assert.Equal(1, jumps);
    }

    [Fact]
    public void JumpBufferTapAndCoyoteTime()
    {
        using var play = new Play();
        var impacts = new List<float>();
        var jumps = 0;
        Player.onLanded.AddListener(impacts.Add);
        Player.onJump.AddListener(() => jumps++);

        // A held jump, then Space pressed just before landing: the player jumps again on landing.
        play.Do("hold Space 0.5");
        FramesUntil(play, () => Play.PlayerPosition.y < 0.4f);
        play.Do("press Space", "wait 0.2");
        Assert.Equal(2, jumps);
        Assert.Single(impacts);
        Assert.True(Play.PlayerPosition.y > 0.3f);

        // A tap jumps lower than a held press: it lands softer.
        play.Do("wait 1", "press Space", "wait 1");
        Assert.Equal(3, impacts.Count);
        Assert.True(impacts[2] < impacts[0] * 0.8f, $"tap {impacts[2]} held {impacts[0]}");

        // Walking off the floor's edge, Space still jumps a moment later.
        FramesUntil(play, () => !Player.IsGrounded, "hold W 0.01");
        play.Do("press W Space");
        Assert.Equal(4, jumps);
        Assert.True(Play.PlayerPosition.y > 0f);
    }

    [Fact]
    public void FallingOffTheFloorRespawnsAtTheSpawn()
    {
        using var play = new Play();
        int fell = 0, respawned = 0, landed = 0;
        Player.onFell.AddListener(() => fell++);
        Player.onRespawn.AddListener(() => respawned++);
        Player.onLanded.AddListener(_ => landed++);

        // S held until the player is dead: the respawn stops that run too.
        FramesUntil(play, () => Player.IsDead, "hold S 0.01");
        Assert.True(Play.PlayerPosition.y < -15f);
        Assert.Equal(1, fell);

        // Dead for respawnDelay (1.2 s), then back at the spawn facing as at the start, standing.
        play.Do("wait 1.1");
        Assert.True(Player.IsDead);
        play.Do("wait 0.2", "wait 0.5");
        Assert.False(Player.IsDead);
        Assert.Equal(Vector3.zero, Play.PlayerPosition);
        Assert.Equal(0f, Yaw, 1);
        Assert.True(Player.IsGrounded);
        Assert.Equal(1, respawned);
        Assert.Equal(1, landed);
    }

    [Fact]
    public void RoomCameraTurnsAfterThePlayerWithinItsLimit()
    {
        using var play = new Play();
        Transform cam = Play.Named("Main Camera").transform;
        Quaternion view = Play.Named("Спальня").transform.rotation;

        // Walking right, the camera turns right after the player, standing where it stands.
        play.Do("hold D 1", "wait 1");
        Assert.InRange(cam.eulerAngles.y, 5f, 20f);
        Assert.Equal(new Vector3(1f, 9f, -11f), cam.position);

        // Falling far below, the camera follows no further than 25° from the room's view.
        play.Do("hold S 2");
        float most = 0f;
        bool died = false;
        FramesUntil(play, () =>
        {
            most = Mathf.Max(most, Quaternion.Angle(view, cam.rotation));
            died |= Player.IsDead;
            return died && !Player.IsDead;
        });
        Assert.InRange(most, 24f, 25.01f);
    }

    [Fact]
    public void DebugOverlaysShowGroundInventoryAndHints()
    {
        using var play = new Play();
        play.Do("hold W 0.45", "hold D 0.45");
        string screen = play.Screen();
        Assert.Contains("Grounded: True", screen);
        Assert.Contains("Ключи: -\nБатарейки: 0\nНесёт: -", screen);
        Assert.Contains("E — Подобрать", screen);

        play.Do("press E", "hold Space 0.1");
        screen = play.Screen();
        Assert.Contains("Grounded: False", screen);
        Assert.Contains("Space held: True", screen);
        Assert.Contains("Батарейки: 1", screen);

        play.Do("wait 1", "hold S 0.9", "press E", "wait 0.5");
        screen = play.Screen();
        Assert.Contains("Несёт: Коробка", screen);
        Assert.Contains("G — Поставить", screen);
    }
}
