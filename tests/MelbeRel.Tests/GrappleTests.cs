/*
 * Drives the grapple through the Game harness. Each test builds a room, equips the grapple with
 * one SwitchWeapon press, aims the mouse right of the player and holds buttons while stepping
 * frames. It then checks the hook, the player's speed and dashes, and the sounds played. Fire is
 * the shared way in, and InHand tells whether the hook has come back to rest at the player.
 */
using System.Reflection;
using Celeste;
using Celeste.Mod.MelbeRel.Entities;
using Celeste.Mod.WeaponryAPI;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace MelbeRel.Tests;

public class GrappleTests
{
    /// <summary>
    /// Spawn at (100, 100) puts the hand 7 px up at y 93, the line every target and wall in these
    /// tests is placed across.
    /// </summary>
    static readonly Vector2 Spawn = new Vector2(100f, 100f);

    /// <summary>Equips the grapple and holds left with the cursor straight right of the player (the hook flies along y 93).</summary>
    static GrappleHook Fire(Game game)
    {
        // One press moves from no weapon to the first registered weapon, the grapple.
        game.Press(WeaponryAPIModule.Settings.SwitchWeapon);
        MInput.Mouse.Position = new Vector2(250f, 92f);
        MInput.Mouse.LeftHeld = true;
        game.Step(10); // a hook that hit nothing is back in hand by then
        return game.Find<GrappleHook>();
    }

    /// <summary>
    /// When it is not latched, the hook rests 7 px above the player's position, so the tests read a
    /// hook at that spot as let go or never landed.
    /// </summary>
    static bool InHand(Game game, GrappleHook hook) => hook.Position == game.Player.Position - new Vector2(0f, 7f);

    [Fact]
    public void HookLatchesToASolidRopePullsBackRightReelsInReleaseLetsGo()
    {
        using Game game = new Game();
        // The refill lies on the hook's path, short of the wall spanning x 160 to 180, so the hook
        // crosses it before latching. The dash zeroed on the next line can only come back through
        // the hook.
        game.Load(Spawn, new[] { Game.Data("refill", 130f, 93f) }, new[] { new Rectangle(160, 60, 20, 60) });
        game.Player.Dashes = 0;

        GrappleHook hook = Fire(game);

        Assert.True(hook.CollideCheck<Solid>());
        Assert.Equal(1, game.Player.Dashes);
        Assert.Contains("event:/melberel_grapple_land", Audio.Played);

        // Moving left at 120 stretches the rope. Within 5 frames its pull must cut that speed
        // while the hook stays in the wall.
        game.Player.Speed = new Vector2(-120f, 0f);
        game.Step(5);
        Assert.True(hook.CollideCheck<Solid>());
        Assert.True(game.Player.Speed.X > -120f);

        game.Player.Speed = Vector2.Zero;
        float x = game.Player.X;
        // Holding right reels in: from rest the player must gain more than 10 px toward the wall
        // in 10 frames.
        MInput.Mouse.RightHeld = true;
        game.Step(10);
        Assert.True(game.Player.X > x + 10f);

        // With both buttons up the hook returns within 2 frames.
        MInput.Mouse.RightHeld = MInput.Mouse.LeftHeld = false;
        game.Step(2);
        Assert.True(InHand(game, hook));
    }

    [Fact]
    public void ReeledInToMinimumLengthTheHookLetsGo()
    {
        using Game game = new Game();
        game.Load(Spawn, solids: new[] { new Rectangle(160, 60, 20, 60) });
        GrappleHook hook = Fire(game);
        Assert.False(InHand(game, hook));

        // Right is never released. After 40 frames the rope has reached its minimum length and the
        // hook has let go by itself.
        MInput.Mouse.RightHeld = true;
        game.Step(40);
        Assert.True(InHand(game, hook));
    }

    [Fact]
    public void RightClickNearALatchedEnemyStrikesItAndLetsGo()
    {
        using Game game = new Game();
        game.Load(Spawn, new[] { Game.Data("MelbeRel/Dummy", 160f, 93f) });
        Dummy dummy = game.Find<Dummy>();
        GrappleHook hook = Fire(game);
        Assert.False(InHand(game, hook));

        // The dummy latched at x 160 is 60 px away. Within 4 frames of holding right it takes a
        // strike that leaves it at 90 health, and the hook comes back.
        MInput.Mouse.RightHeld = true;
        game.Step(4);

        Assert.Equal(90f, dummy.health);
        Assert.True(InHand(game, hook));
    }

    [Fact]
    public void RightClickPullsALatchedTheoCrystal()
    {
        using Game game = new Game();
        game.Load(Spawn, new[] { Game.Data("theoCrystal", 160f, 100f) });
        TheoCrystal theo = game.Find<TheoCrystal>();
        GrappleHook hook = Fire(game);

        // A latched crystal is pulled instead of the player: in 10 frames it moves from x 160 to
        // left of 140, and the hook stays on it.
        MInput.Mouse.RightHeld = true;
        game.Step(10);

        Assert.True(theo.X < 140f);
        Assert.False(InHand(game, hook));
    }

    [Theory]
    [InlineData("booster")]
    [InlineData("badelineBoost")]
    [InlineData("flingBird")]
    [InlineData("bumper")]
    [InlineData("snowball")]
    [InlineData("puffer")]
    public void RangeTargetsLatch(string name)
    {
        using Game game = new Game();
        // Each target sits at x 160 on the hook's line, and the hook must stop on it, within 10 px
        // either side, instead of returning.
        game.Load(Spawn, new[] { Game.Data(name, 160f, 93f) });
        GrappleHook hook = Fire(game);

        Assert.False(InHand(game, hook));
        Assert.InRange(hook.X, 150f, 170f);
    }

    [Fact]
    public void RightPressAndReleaseThrowsAnAnchorThatFallsAndExpires()
    {
        using Game game = new Game();
        game.Load(Spawn);
        game.Press(WeaponryAPIModule.Settings.SwitchWeapon);
        game.Player.Speed = new Vector2(90f, 0f);
        MInput.Mouse.Position = new Vector2(250f, 92f);

        // A press and release of the right binding with a dash in hand throws a free anchor
        // instead of firing the hook.
        game.Press(WeaponryAPIModule.Settings.RightClickAlternative);

        GrappleHookPoint point = game.Find<GrappleHookPoint>();
        // The anchor is thrown level at 490 px/s while the player runs right at 90, and the throw
        // spends the dash.
        Assert.Equal(new Vector2(490f, 0f), point.Speed);
        Assert.Equal(0, game.Player.Dashes);
        float y = point.Y;
        // After 170 frames gravity has turned the anchor downward and it is still in the level; 15
        // frames later it has been removed.
        game.Step(170);
        Assert.True(point.Y > y && point.Speed.Y > 0f);
        Assert.NotNull(point.Scene);
        game.Step(15);
        Assert.Null(point.Scene);
    }

    [Fact]
    public void AnchorThrowWithoutADashDoesNothing()
    {
        using Game game = new Game();
        game.Load(Spawn);
        game.Player.Dashes = 0;
        game.Press(WeaponryAPIModule.Settings.SwitchWeapon);

        game.Press(WeaponryAPIModule.Settings.RightClickAlternative);

        // With no dash the binding throws nothing and the dash count stays at zero.
        Assert.Null(game.Find<GrappleHookPoint>());
        Assert.Equal(0, game.Player.Dashes);
    }

    [Fact]
    public void PlacedHookPointStaysForeverAndHoldsTheHook()
    {
        using Game game = new Game();
        game.Load(Spawn, new[] { Game.Data("MelbeRel/grappleHookPoint", 160f, 93f) });
        GrappleHookPoint point = game.Find<GrappleHookPoint>();
        // A placed point has no speed, so 300 frames later it is still where the map put it.
        game.Step(300);
        Assert.Equal(new Vector2(160f, 93f), point.Position);

        GrappleHook hook = Fire(game);

        // Latching onto the point neither removes it nor moves it.
        Assert.NotNull(point.Scene);
        Assert.True(hook.CollideCheck(point));
    }

    [Fact]
    public void WarpHookIsPlacedWithItsNodesAndTheHookLatchesToIt()
    {
        using Game game = new Game();
        Vector2[] nodes = { new Vector2(200f, 60f), new Vector2(240f, 60f) };
        game.Load(Spawn, new[] { Game.Data("MelbeRel/warpHook", 160f, 93f, 0, 0, null, nodes) });
        WarpHook warp = game.Find<WarpHook>();
        // The nodes live in a private field named nodes and are read here by reflection, so
        // renaming that field breaks this check.
        Assert.Equal(nodes, (Vector2[])typeof(WarpHook).GetField("nodes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(warp));

        GrappleHook hook = Fire(game);

        // The hook ends within 15 px of the warp hook's position.
        Assert.True(Vector2.Distance(hook.Position, warp.Position) <= 15f);
    }

    [Fact]
    public void InToggleModeReleaseKeepsTheHookAndAFreshPressLetsGo()
    {
        using Game game = new Game(s => s.GrappleUseToggle = true);
        game.Load(Spawn, solids: new[] { new Rectangle(160, 60, 20, 60) });
        GrappleHook hook = Fire(game);

        // In toggle mode, letting go of left keeps the hook in the wall for at least 5 frames.
        MInput.Mouse.LeftHeld = false;
        game.Step(5);
        Assert.True(hook.CollideCheck<Solid>());

        // A fresh press followed by a release lets go within 2 frames.
        MInput.Mouse.LeftHeld = true;
        game.Step();
        MInput.Mouse.LeftHeld = false;
        game.Step(2);
        Assert.True(InHand(game, hook));
    }

    /// <summary>A hook point lets go within 24 px of the spot above the hook, a range target within 8 px.</summary>
    [Theory]
    [InlineData("MelbeRel/grappleHookPoint", 22f, false)]
    [InlineData("MelbeRel/grappleHookPoint", 27f, true)]
    [InlineData("booster", 6f, false)]
    [InlineData("booster", 10f, true)]
    public void HookLetsGoWhenThePlayerGetsCloseEnough(string name, float distance, bool held)
    {
        using Game game = new Game();
        game.Load(Spawn, new[] { Game.Data(name, 160f, 93f) });
        GrappleHook hook = Fire(game);
        Assert.False(InHand(game, hook));

        // The player is moved the given distance left of the hook and 10 px above it, with no
        // speed, so only the distance check decides within 2 frames. For example, 22 px from a
        // hook point lets go, while 27 px keeps the hook.
        game.Player.Position = hook.Position + new Vector2(-distance, -10f);
        game.Player.Speed = Vector2.Zero;
        game.Step(2);

        Assert.Equal(held, !InHand(game, hook));
    }

    [Fact]
    public void HookIsNotFiredInADreamDash()
    {
        using Game game = new Game();
        game.Load(Spawn, solids: new[] { new Rectangle(160, 60, 20, 60) });
        // The dream dash state is set before Fire, so the hook must stay in hand and no landing
        // sound may play.
        game.Player.StateMachine.State = Player.StDreamDash;

        GrappleHook hook = Fire(game);

        Assert.True(InHand(game, hook));
        Assert.DoesNotContain("event:/melberel_grapple_land", Audio.Played);
    }
}
