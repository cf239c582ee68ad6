/*
 * Exercises the room-level features. Holding the spectator binding freezes the player and flies
 * the camera, and the versioned auto camera follows the player and clamps to the room. The
 * framerate trigger overrides frame time until the next load, and the URL trigger hands links to
 * the system opener. The URL test puts a script named xdg-open first on PATH and reads back what
 * it was given.
 */
using System;
using System.IO;
using System.Threading;
using Celeste;
using Celeste.Mod.MelbeRel;
using Microsoft.Xna.Framework;
using Xunit;

namespace MelbeRel.Tests;

public class TriggerTests
{
    [Fact]
    public void SpectatorFreezesThePlayerFliesTheCameraAndLandsThePlayerAtTheGhost()
    {
        using Game game = new Game(settings => { settings.EnableSpectator = true; settings.SpectatorCameraBounds = false; });
        game.Load(new Vector2(160f, 90f));
        Player player = game.Player;

        // While the binding is held, the player stays at spawn and inactive, and the camera moves
        // right past x 100 in 60 frames.
        MelbeRelModule.Settings.Spectator.Held = true;
        Input.MoveX.Value = 1;
        game.Step(60);
        Assert.Equal(new Vector2(160f, 90f), player.Position);
        Assert.False(player.Active);
        Assert.True(game.Level.Camera.Position.X > 100f);

        // Movement stops, and the camera position read after 120 settling frames is where the
        // player must land.
        Input.MoveX.Value = 0;
        game.Step(120);
        Vector2 camera = game.Level.Camera.Position;
        MelbeRelModule.Settings.Spectator.Held = false;
        game.Step();

        Assert.True(player.Active);
        // On release, the player is placed at the middle of the view, 160 and 90 px from the
        // camera's corner, within 1 px.
        Assert.InRange(player.X, camera.X + 159f, camera.X + 161f);
        Assert.InRange(player.Y, camera.Y + 89f, camera.Y + 91f);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void SpectatorCameraStaysInsideTheRoomOnlyWithCameraBounds(bool bounds)
    {
        using Game game = new Game(settings => { settings.EnableSpectator = true; settings.SpectatorCameraBounds = bounds; });
        game.Load(new Vector2(160f, 90f));

        MelbeRelModule.Settings.Spectator.Held = true;
        // This moves up and left for 60 frames. With bounds the camera is held at the room's
        // corner (0, 0); without them it goes below zero on both axes.
        Input.MoveX.Value = Input.MoveY.Value = -1;
        game.Step(60);

        Vector2 camera = game.Level.Camera.Position;
        Assert.Equal(bounds, camera == Vector2.Zero);
        Assert.Equal(!bounds, camera.X < 0f && camera.Y < 0f);
    }

    [Fact]
    public void AutoCamEasesTowardThePlayerAndLeadsTheWayItRuns()
    {
        using Game game = new Game();
        game.Load(new Vector2(100f, 270f), triggers: new[] { Game.Data("MelbeRel/autoCam_Ver3", 0f, 0f, 960, 540) });
        // Load builds a 320x180 room, so the bounds are widened to match the 960x540 trigger.
        game.Level.Session.LevelData.Bounds = new Rectangle(0, 0, 960, 540);
        game.Player.Speed = new Vector2(120f, 0f);

        game.Step();
        // The player's Y of 270 gives a target camera Y of 180. After one frame the camera is
        // between 1 and 179, eased rather than snapped.
        Assert.InRange(game.Level.Camera.Position.Y, 1f, 179f);

        game.Step(240);
        // After 4 seconds running right, the middle of the view must sit 0.5 to 10 px ahead of the
        // player.
        Assert.InRange(game.Level.Camera.Position.X + 160f - game.Player.X, 0.5f, 10f);
    }

    [Theory]
    [InlineData(20f, 20f, 0f, 0f)]
    [InlineData(940f, 520f, 640f, 360f)]
    public void AutoCamStaysInsideTheRoom(float x, float y, float cameraX, float cameraY)
    {
        using Game game = new Game();
        game.Load(new Vector2(x, y), triggers: new[] { Game.Data("MelbeRel/autoCam_Ver3", 0f, 0f, 960, 540) });
        game.Level.Session.LevelData.Bounds = new Rectangle(0, 0, 960, 540);
        // The camera starts mid-room, so both clamps have to move it.
        game.Level.Camera.Position = new Vector2(300f, 200f);

        game.Step(300);

        Assert.Equal(new Vector2(cameraX, cameraY), game.Level.Camera.Position);
    }

    [Fact]
    public void FramerateTriggerSetsTheFrameTimeUntilTheNextLevelLoad()
    {
        using Game game = new Game(settings => settings.LevelFPS = 120);
        // The trigger covers the spawn point and asks for 30 frames per second.
        game.Load(new Vector2(100f, 100f), triggers: new[] { Game.Data("MelbeRel/changeFramerate", 80f, 80f, 40, 40, new { framerate = 30 }) });

        game.Step();
        Assert.Equal(TimeSpan.FromSeconds(1.0 / 30), game.Engine.TargetElapsedTime);
        Assert.True(MelbeRelModule.FPSOverride);

        // A new level load restores the 120 from settings and clears the override.
        game.Load(new Vector2(10f, 10f));
        Assert.Equal(TimeSpan.FromSeconds(1.0 / 120), game.Engine.TargetElapsedTime);
        Assert.False(MelbeRelModule.FPSOverride);
    }

    [Theory]
    [InlineData("https://maker-site.example/maps/1", "https://maker-site.example/maps/1")]
    [InlineData("https://maps.maker-site.example/a", "https://maps.maker-site.example/a")]
    [InlineData("https://www.youtube.com/watch?v=dQw4w9WgXcQ", "https://www.youtube.com/watch?v=dQw4w9WgXcQ")]
    [InlineData("https://maker-site.example.evil.test/", "https://helper.maker-site.example/openurl?url=https%3A%2F%2Fmaker-site.example.evil.test%2F&map=Test%2FArea")]
    [InlineData("https://evilmaker-site.example/?a=1&b=2", "https://helper.maker-site.example/openurl?url=https%3A%2F%2Fevilmaker-site.example%2F%3Fa%3D1%26b%3D2&map=Test%2FArea")]
    [InlineData("maker-site.example/maps", "https://helper.maker-site.example/openurl?url=maker-site.example%2Fmaps&map=Test%2FArea")]
    [InlineData("file://maker-site.example/share/run.sh", "https://helper.maker-site.example/openurl?url=file%3A%2F%2Fmaker-site.example%2Fshare%2Frun.sh&map=Test%2FArea")]
    [System.Runtime.Versioning.SupportedOSPlatform("linux")]
    public void OpenURLOpensMakerSiteLinksAsIsAndOthersThroughTheRedirectPage(string url, string opened)
    {
        // The fake opener appends its first argument as one line to a log file in a new temporary
        // directory.
        string dir = Directory.CreateTempSubdirectory("xdg-open").FullName;
        string script = Path.Combine(dir, "xdg-open"), log = Path.Combine(dir, "opened");
        File.WriteAllText(script, $"#!/bin/sh\nprintf '%s\\n' \"$1\" >> '{log}'\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        string path = Environment.GetEnvironmentVariable("PATH");
        using Game game = new Game();
        game.Load(new Vector2(100f, 100f), triggers: new[] { Game.Data("MelbeRel/openURL", 80f, 80f, 40, 40, new { url }) });

        // PATH is prepended only around the frame in which the trigger fires, and restored in
        // finally, so the rest of the process keeps the real PATH.
        Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
        try { game.Step(); }
        finally { Environment.SetEnvironmentVariable("PATH", path); }
        // The opener runs as a separate process, so this waits up to 5 seconds (100 tries of 50
        // ms) for a complete line.
        for (int i = 0; i < 100 && !(File.Exists(log) && File.ReadAllText(log).EndsWith('\n')); i++)
            Thread.Sleep(50);

        // There must be exactly one line, meaning the link was opened once.
        Assert.Equal(opened + "\n", File.ReadAllText(log));
        Directory.Delete(dir, true);
    }
}
