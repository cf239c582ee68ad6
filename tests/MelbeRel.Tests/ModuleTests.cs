/*
 * Checks what loading the module sets up and what its level handlers do. It covers the three
 * weapons and their lock-on tables, and that unloading detaches the handlers. It also checks that
 * level load and level exit apply the frame rate, window title, window border and spectator
 * settings. Window borders are read and set directly through SDL on the game window.
 */
using System;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.MelbeRel;
using Celeste.Mod.MelbeRel.Entities;
using Celeste.Mod.WeaponryAPI;
using Microsoft.Xna.Framework;
using Monocle;
using SDL2;
using Xunit;

namespace MelbeRel.Tests;

public class ModuleTests
{
    [Fact]
    public void LoadRegistersTheThreeWeaponsAndTheGameStillUpdates()
    {
        using Game game = new Game();

        // Registry order fixes how many SwitchWeapon presses the other tests use: one for the
        // grapple, two for the plasma gun, three for the spear.
        Assert.Equal(new[] { "dh_grapple", "dh_plasmagun", "dh_spear" }, WeaponRegistry.Weapons.Select(w => w.Name));
        // Lock-on offsets are set per type: a crystal is aimed 10 px above its position, the boss
        // 7 px.
        Assert.Equal(new Vector2(0f, -10f), MelbeRelModule.grapple.Lockons[typeof(TheoCrystal)]);
        Assert.Equal(new Vector2(0f, -7f), MelbeRelModule.grapple.Lockons[typeof(FinalBoss)]);
        Assert.Equal(14, MelbeRelModule.grapple.Lockons.Count);
        Assert.True(MelbeRelModule.plasmagun.Lockons.ContainsKey(typeof(Enemy)));
        Assert.Empty(MelbeRelModule.spear.Lockons);

        // The point's speed is set by hand because a placed point stays still. Moving after one
        // frame shows the level still updates with the module loaded.
        game.Load(new Vector2(100f, 100f), new[] { Game.Data("MelbeRel/grappleHookPoint", 40f, 40f) });
        GrappleHookPoint point = game.Find<GrappleHookPoint>();
        point.Speed = new Vector2(60f, 0f);
        game.Step();
        Assert.True(point.Position.X > 40f);
    }

    [Fact]
    public void UnloadRemovesTheLevelHandlers()
    {
        using Game game = new Game();
        // Unloading before the level loads leaves no handler to clear FPSOverride, so the flag
        // stays set.
        Everest.Loader.UnloadAll();
        MelbeRelModule.FPSOverride = true;

        game.Load(new Vector2(100f, 100f));

        Assert.True(MelbeRelModule.FPSOverride);
    }

    static bool Borderless() => (SDL.SDL_GetWindowFlags(Engine.Instance.Window.Handle) & (uint)SDL.SDL_WindowFlags.SDL_WINDOW_BORDERLESS) != 0;

    // The window starts in the state the setting does not want, so both rows must flip it.
    static void SetBorderless(bool borderless) => SDL.SDL_SetWindowBordered(Engine.Instance.Window.Handle, borderless ? SDL.SDL_bool.SDL_FALSE : SDL.SDL_bool.SDL_TRUE);

    /// <summary>
    /// One flag turns on UnlockFPS, the title status and the spectator together. Level and menu
    /// rates differ (120 and 90) so each test can tell which was applied.
    /// </summary>
    static Game Start(bool on, bool decorations) => new Game(s =>
    {
        s.UnlockFPS = s.TitleStatus = s.EnableSpectator = on;
        s.LevelFPS = 120;
        s.MenuFPS = 90;
        s.WindowTitle = "Melbe";
        s.WindowDecorations = decorations;
    });

    [Theory]
    [InlineData(true, 120, "Melbe | Playing: Test Area (a-01)", false)]
    [InlineData(false, 60, "Melbe ", true)]
    public void LevelLoadAppliesTheSettings(bool on, int fps, string title, bool decorations)
    {
        using Game game = Start(on, decorations);
        // The border is first put in the state the setting does not want, and FPSOverride is set,
        // so the load has to change both.
        SetBorderless(decorations);
        MelbeRelModule.FPSOverride = true;

        game.Load(new Vector2(100f, 100f));

        Assert.Equal(TimeSpan.FromSeconds(1.0 / fps), Engine.Instance.TargetElapsedTime);
        Assert.Equal(title, Engine.Instance.Window.Title);
        Assert.Equal(!decorations, Borderless());
        Assert.False(MelbeRelModule.FPSOverride);
        // The teleport entity appears only when the flags are on.
        Assert.Equal(on, game.Find<GranularTeleport>() != null);
        Assert.Equal(new[] { "dh_grapple_preview", "dh_plasma_preview", "dh_spear_preview" },
            WeaponRegistry.Weapons.Select(w => w.weaponPreview.SpriteID));
    }

    [Theory]
    [InlineData(true, 90, "Melbe | In Menus", false)]
    [InlineData(false, 60, "Melbe ", true)]
    public void LevelExitAppliesTheMenuSettings(bool on, int fps, string title, bool decorations)
    {
        using Game game = Start(on, decorations);
        game.Load(new Vector2(100f, 100f));
        // The border is reset after the load, so the exit itself must apply the menu settings.
        SetBorderless(decorations);
        MelbeRelModule.FPSOverride = true;

        game.Level.Exit();

        Assert.Equal(TimeSpan.FromSeconds(1.0 / fps), Engine.Instance.TargetElapsedTime);
        Assert.Equal(title, Engine.Instance.Window.Title);
        Assert.Equal(!decorations, Borderless());
        Assert.False(MelbeRelModule.FPSOverride);
    }
}
