/*
 * Covers the plasma gun and the spear through the same harness. Equip selects a weapon by
 * SwitchWeapon presses and AimSpear points the spear level to one side. Tests then press bindings
 * or hold mouse buttons and check projectiles, player speed, stamina, enemy health and the time
 * rate. Shots counts the gun's sound to tell how many pellets were fired, and Engine.DeltaTime
 * compared with RawDeltaTime shows when time is slowed.
 */
using System.Linq;
using Celeste;
using Celeste.Mod.MelbeRel.Entities;
using Celeste.Mod.WeaponryAPI;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace MelbeRel.Tests;

public class WeaponTests
{
    static readonly Vector2 Spawn = new Vector2(100f, 100f);
    /// <summary>
    /// This is a wall from x 120 to 136 and y 40 to 120, 20 px right of spawn, covering the aim
    /// line.
    /// </summary>
    static readonly Rectangle Wall = new Rectangle(120, 40, 16, 80);

    /// <summary>Presses SwitchWeapon: twice for the plasma gun, three times for the spear.</summary>
    static T Equip<T>(Game game, int presses) where T : Entity
    {
        // Each press holds and then releases over two frames, and the result is the first entity
        // of type T the level holds afterward.
        for (int i = 0; i < presses; i++)
            game.Press(WeaponryAPIModule.Settings.SwitchWeapon);
        return game.Find<T>();
    }

    /// <summary>Equips the spear aimed straight right (left when <paramref name="left"/>) of the player.</summary>
    static Spear AimSpear(Game game, bool left = false)
    {
        Spear spear = Equip<Spear>(game, 3);
        // y 86 keeps the aim level, and a step follows so the new aim is in use before any test
        // presses.
        MInput.Mouse.Position = new Vector2(left ? 0f : 250f, 86f);
        game.Step();
        return spear;
    }

    static int Shots() => Audio.Played.Count(e => e == "event:/melberel_plasmagun");

    [Fact]
    public void PlasmaGunFiresAPelletEveryFifthOfASecondAndPushesThePlayerBack()
    {
        using Game game = new Game();
        game.Load(Spawn);
        Equip<PlasmaGun>(game, 2);
        MInput.Mouse.Position = new Vector2(250f, 94f);
        MInput.Mouse.LeftHeld = true;

        // The first frame with left held fires a pellet at 450 px/s and pushes the player back at
        // 90 px/s.
        game.Step();
        PlasmaPellet pellet = game.Find<PlasmaPellet>();
        Assert.Equal(new Vector2(450f, 0f), pellet.Speed);
        Assert.Equal(new Vector2(-90f, 0f), game.Player.Speed);
        float x = pellet.X;
        game.Step();
        // One frame moves the pellet 450 / 60 = 7.5 px.
        Assert.Equal(x + 7.5f, pellet.X, 3);

        // After 12 frames there has been one shot. By 15 frames there is a second, and the speed
        // of -180 matches two pushes of 90.
        game.Step(10);
        Assert.Equal(1, Shots());
        game.Step(3);
        Assert.Equal(2, Shots());
        Assert.Equal(new Vector2(-180f, 0f), game.Player.Speed);
    }

    [Theory]
    [InlineData("dashSwitch", 88f)]
    [InlineData("dashBlock", 84f)]
    [InlineData("fallingBlock", 84f)]
    [InlineData("seeker", 92f)]
    [InlineData("badelineOldsite", 92f)]
    public void PelletActsOnWhatItHitsThenPelletAndTrailLeave(string name, float y)
    {
        using Game game = new Game();
        // The target's 16x16 box is placed at x 150, with y chosen to cover the pellet's line. The
        // test takes the target to be the first entity in the list.
        game.Load(Spawn, new[] { Game.Data(name, 150f, y, 16, 16) });
        Entity target = game.Level.Entities.First();
        Equip<PlasmaGun>(game, 2);
        MInput.Mouse.Position = new Vector2(250f, 94f);

        game.Press(WeaponryAPIModule.Settings.LeftClickAlternative);
        game.Step(10);

        // A switch is pressed, a falling block triggered and a seeker bounced; any other target is
        // removed.
        Assert.True(target switch
        {
            DashSwitch s => s.pressed,
            FallingBlock f => f.Triggered,
            Seeker s => s.Bounced,
            _ => target.Scene == null,
        });
        Assert.Null(game.Find<PlasmaPellet>());
        // The trail outlives the pellet but is gone within 60 more frames.
        game.Step(60);
        Assert.Null(game.Find<PlasmaPelletTrail>());
    }

    [Fact]
    public void PlasmaGunDoesNotFireInACutscene()
    {
        using Game game = new Game();
        game.Load(Spawn);
        Equip<PlasmaGun>(game, 2);
        // With a cutscene running, 30 frames of left held fire nothing and give no push.
        game.Level.InCutscene = true;

        MInput.Mouse.LeftHeld = true;
        game.Step(30);

        Assert.Null(game.Find<PlasmaPellet>());
        Assert.Equal(Vector2.Zero, game.Player.Speed);
    }

    [Fact]
    public void DummyTakesAHitAndShowsItsCooldown()
    {
        using Game game = new Game();
        // The dummy stands in front of a dash block. The pellet stops on the dummy, leaving it at
        // 90 health, and the block stays whole.
        game.Load(Spawn, new[] { Game.Data("MelbeRel/Dummy", 150f, 92f), Game.Data("dashBlock", 144f, 84f, 16, 16) });
        Dummy dummy = game.Find<Dummy>();
        Equip<PlasmaGun>(game, 2);
        MInput.Mouse.Position = new Vector2(250f, 94f);

        game.Press(WeaponryAPIModule.Settings.LeftClickAlternative);
        game.Step(10);

        Assert.Equal(90f, dummy.health);
        Assert.NotNull(game.Find<DashBlock>());
        Assert.True(dummy.damageCooldown > 0f);
    }

    [Fact]
    public void SpearStabLungesTowardTheCursorAndHitsAnEnemyInReach()
    {
        using Game game = new Game();
        game.Load(Spawn, new[] { Game.Data("MelbeRel/Dummy", 140f, 94f) });
        Dummy dummy = game.Find<Dummy>();
        AimSpear(game);

        game.Press(WeaponryAPIModule.Settings.LeftClickAlternative);
        // The press alone lunges toward the cursor at (270, -60) and spends 40 stamina, from 110
        // down to 70.
        Assert.Equal(new Vector2(270f, -60f), game.Player.Speed);
        Assert.Equal(70f, game.Player.Stamina);

        game.Step(5);
        // Within 5 more frames the dummy in reach is down to 84 health.
        Assert.Equal(84f, dummy.health);
    }

    [Fact]
    public void StabIntoAWallReboundsAndAJumpGivesAWallJump()
    {
        using Game game = new Game();
        game.Load(Spawn, solids: new[] { Wall });
        AimSpear(game);

        // The stab meets the wall on the first frame, so the player rebounds at 320 px/s to the
        // left and keeps all 110 stamina.
        WeaponryAPIModule.Settings.LeftClickAlternative.Held = true;
        game.Step();
        Assert.Equal(new Vector2(-320f, 0f), game.Player.Speed);
        Assert.Equal(110f, game.Player.Stamina);

        // Holding jump with left for 6 frames must end at a speed of (-170, -250).
        Input.Jump.Held = true;
        Input.MoveX.Value = -1;
        game.Step(6);
        Assert.Equal(new Vector2(-170f, -250f), game.Player.Speed);
    }

    [Fact]
    public void SpearDoesNotLungeWithStaminaAtOne()
    {
        using Game game = new Game();
        game.Load(Spawn);
        AimSpear(game);
        // At 1 stamina the stab still plays its sound but neither lunges nor spends stamina.
        game.Player.Stamina = 1f;

        game.Press(WeaponryAPIModule.Settings.LeftClickAlternative);

        Assert.Contains("event:/melberel_spear", Audio.Played);
        Assert.Equal(Vector2.Zero, game.Player.Speed);
        Assert.Equal(1f, game.Player.Stamina);
    }

    [Fact]
    public void RightPressOnAWallLodgesTheSpearAndHoldsThePlayerWhileGraceLasts()
    {
        using Game game = new Game();
        game.Load(Spawn, solids: new[] { Wall });
        AimSpear(game);

        // Pressing right while facing the wall lodges the spear. The player then holds in place
        // for 30 frames against a 200 px/s fall while stamina drains, staying at 1 or more.
        MInput.Mouse.RightHeld = true;
        game.Step();
        Vector2 held = game.Player.Position;
        game.Player.Speed = new Vector2(0f, 200f);
        game.Step(30);
        Assert.Equal(held, game.Player.Position);
        Assert.InRange(game.Player.Stamina, 1f, 109f);

        // After 250 more frames the hold is over, and the same fall carries the player more than
        // 10 px down.
        game.Step(250);
        game.Player.Speed = new Vector2(0f, 200f);
        game.Step(5);
        Assert.True(game.Player.Y > held.Y + 10f);
    }

    [Theory]
    [InlineData(20)]
    [InlineData(300)]
    public void ReleasingALodgeThrowsNothingAndTheNextHoldSlowsTimeAndThrows(int lodgeFrames)
    {
        using Game game = new Game();
        game.Load(Spawn, solids: new[] { Wall });
        Spear spear = AimSpear(game);
        MInput.Mouse.RightHeld = true;
        game.Step(lodgeFrames);
        MInput.Mouse.RightHeld = false;
        game.Step();
        Assert.DoesNotContain("event:/melberel_spear", Audio.Played);
        game.Player.Stamina = 110f;

        // Aimed left and held for 30 frames, time slows, and on release the spear flies past x 40.
        MInput.Mouse.Position = new Vector2(0f, 86f);
        game.Step();
        MInput.Mouse.RightHeld = true;
        game.Step(30);
        Assert.True(Engine.DeltaTime < Engine.RawDeltaTime);
        MInput.Mouse.RightHeld = false;
        game.Step(10);
        Assert.True(spear.X < 40f);
    }

    [Fact]
    public void HoldingRightInTheAirSlowsTimeAndReleaseThrowsTheSpear()
    {
        using Game game = new Game();
        game.Load(Spawn, new[] { Game.Data("MelbeRel/Dummy", 40f, 94f) });
        Dummy dummy = game.Find<Dummy>();
        Spear spear = AimSpear(game, left: true);

        MInput.Mouse.RightHeld = true;
        game.Step(120);
        // After 2 seconds held, game time runs at a fifth of real time.
        Assert.Equal(0.2, Engine.DeltaTime / Engine.RawDeltaTime, 4);

        MInput.Mouse.RightHeld = false;
        game.Step(10);
        // On release the rate is back to normal, and the spear has flown left past the dummy,
        // which is left at 92.
        Assert.Equal(Engine.RawDeltaTime, Engine.DeltaTime);
        Assert.True(spear.X < 40f);
        Assert.Equal(92f, dummy.health);

        MInput.Mouse.RightHeld = true;
        game.Step(2);
        // Holding again recalls the spear to 6 px above the player within 2 frames.
        Assert.Equal(game.Player.Position - new Vector2(0f, 6f), spear.Position);
    }

    [Fact]
    public void SwitchingWeaponResetsTheTimeRate()
    {
        using Game game = new Game();
        game.Load(Spawn);
        AimSpear(game);
        MInput.Mouse.RightHeld = true;
        game.Step(30);
        Assert.True(Engine.DeltaTime < Engine.RawDeltaTime);

        // The spear leaves at the end of the switch frame; that frame runs at full rate.
        WeaponryAPIModule.Settings.SwitchWeapon.Held = true;
        game.Step();

        Assert.Equal(Engine.RawDeltaTime, Engine.DeltaTime);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    public void WeaponsDoNothingWithoutAPlayer(int presses)
    {
        using Game game = new Game();
        game.Load(Spawn);
        // presses - 1 full presses plus one held frame select weapon 1, 2 or 3. The release frame
        // is left to run with no player.
        Equip<Entity>(game, presses - 1);
        WeaponryAPIModule.Settings.SwitchWeapon.Held = true;
        game.Step();
        WeaponryAPIModule.Settings.SwitchWeapon.Held = false;
        game.Player.RemoveSelf();
        // This applies the removal now, so the next frame runs without a player.
        game.Level.Entities.UpdateLists();

        MInput.Mouse.Position = new Vector2(250f, 94f);
        game.Press(WeaponryAPIModule.Settings.RightClickAlternative);
        MInput.Mouse.LeftHeld = true;
        game.Step(40);

        // With no player, neither a pellet nor an anchor appears, whichever weapon is selected.
        Assert.Null(game.Find<PlasmaPellet>());
        Assert.Null(game.Find<GrappleHookPoint>());
    }
}
