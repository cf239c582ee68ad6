using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.MelbeRel;
using Celeste.Mod.MelbeRel.Entities;
using Celeste.Mod.WeaponryAPI;
using Microsoft.Xna.Framework;
using Xunit;

namespace MelbeRel.Tests;

public class ModuleTests
{
    [Fact]
    public void LoadRegistersTheThreeWeaponsAndTheGameStillUpdates()
    {
        using Game game = new Game();

        Assert.Equal(new[] { "dh_grapple", "dh_plasmagun", "dh_spear" }, WeaponRegistry.Weapons.Select(w => w.Name));
        Assert.Equal(new Vector2(0f, -10f), MelbeRelModule.grapple.Lockons[typeof(TheoCrystal)]);
        Assert.Equal(new Vector2(0f, -7f), MelbeRelModule.grapple.Lockons[typeof(FinalBoss)]);
        Assert.Equal(14, MelbeRelModule.grapple.Lockons.Count);
        Assert.True(MelbeRelModule.plasmagun.Lockons.ContainsKey(typeof(Enemy)));
        Assert.Empty(MelbeRelModule.spear.Lockons);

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
        Everest.Loader.UnloadAll();
        MelbeRelModule.FPSOverride = true;

        game.Load(new Vector2(100f, 100f));

        Assert.True(MelbeRelModule.FPSOverride);
    }
}
