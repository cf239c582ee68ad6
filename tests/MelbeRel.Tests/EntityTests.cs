/*
 * Each test builds a Game, loads a player start, entity data and sometimes solid rectangles, then
 * drives it with Step, Press or the Input fields and checks the positions, speeds, states, dash
 * counts or sounds that result. Near compares vectors to two decimal places for speeds that come
 * out of float math, and Assert.Equal is used where a value should come out exact. The last test
 * reads ColorFromHex methods by reflection instead of through an entity.
 */
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod.MelbeRel.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace MelbeRel.Tests;

public class EntityTests
{
    /// <summary>
    /// xUnit's precision overload rounds both values to two decimals before comparing, so tiny
    /// float drift in a speed does not fail the test.
    /// </summary>
    private static void Near(Vector2 expected, Vector2 actual)
    {
        Assert.Equal(expected.X, actual.X, 2);
        Assert.Equal(expected.Y, actual.Y, 2);
    }

    [Fact]
    public void DupeBoosterLeavesABoosterAtEachSpotHopsAndLeavesAfterItsLastUse()
    {
        using Game game = new Game();
        // The booster sits at (100, 100) and the player 8 px below it, so they touch on the first
        // frame; with offset (30, -10) the next spot is (130, 90).
        game.Load(new Vector2(100f, 108f), new[] { Game.Data("MelbeRel/dupeBooster", 100f, 100f, values: new { iterations = 2, offset_x = 30f, offset_y = -10f }) });

        game.Step(30);
        Assert.Equal(new Vector2(130f, 90f), game.Find<DupeBooster>().Position);
        // Moved to 8 px below the hopped booster, (130, 90), so the second and last use happens
        // there.
        game.Player.Position = new Vector2(130f, 98f);
        game.Step();

        // One Booster is left at each spot the dupe booster occupied, in the order they were left,
        // and with iterations 2 nothing remains to hop after the second use.
        Assert.Equal(new[] { new Vector2(100f, 100f), new Vector2(130f, 90f) }, game.Level.Entities.FindAll<Booster>().Select(b => b.Position));
        Assert.Null(game.Find<DupeBooster>());
    }

    [Fact]
    public void DupeBoosterSpendsOneUseOnATouchThatLasts()
    {
        using Game game = new Game();
        game.Load(new Vector2(100f, 108f), new[] { Game.Data("MelbeRel/dupeBooster", 100f, 100f, values: new { iterations = 2 }) });

        // The player stays on the booster for all 10 frames, yet only one Booster appears, so a
        // touch that lasts counts once.
        game.Step(10);

        Assert.Single(game.Level.Entities.FindAll<Booster>());
        Assert.NotNull(game.Find<DupeBooster>());
    }

    [Theory]
    [InlineData(0, 52f, 60f, 0f, -1f)]
    [InlineData(1, 70f, 55f, -1f, 0f)]
    [InlineData(2, 90f, 55f, 1f, 0f)]
    public void WindPushesPlayerTheoAndGliderAlongItsDirectionAndSpawnsStreaks(int direction, float x, float y, float dx, float dy)
    {
        using Game game = new Game();
        // Direction 0, 1 and 2 map to up, left and right in the rows above; each start lies inside
        // the 64 by 64 field spanning 40 to 104 on both axes, with the crystal and glider placed
        // on the player.
        game.Load(new Vector2(x, y), new[] { Game.Data("MelbeRel/windGenerator", 40f, 40f, 64, 64, new { direction }), Game.Data("theoCrystal", x, y), Game.Data("glider", x, y) });

        game.Step();

        Vector2 wind = new Vector2(dx, dy);
        // After one frame the player and crystal reach 23 px/s along the wind and the glider 16
        // px/s.
        Near(wind * 23f, game.Player.Speed);
        Near(wind * 23f, game.Find<TheoCrystal>().Speed);
        Near(wind * 16f, game.Find<Glider>().Speed);
        game.Step(20);
        // Twenty more frames give the generator time to spawn at least one streak entity.
        Assert.NotNull(game.Find<WindGenerator.WindParticle>());
    }

    [Fact]
    public void RightwardWindStopsAtItsCapButStillPushesWhatMovesDown()
    {
        using Game game = new Game();
        game.Load(new Vector2(90f, 55f), new[] { Game.Data("MelbeRel/windGenerator", 40f, 40f, 64, 64, new { direction = 2 }), Game.Data("theoCrystal", 90f, 55f), Game.Data("glider", 90f, 55f) });
        // Already at 200 px/s (170 for the glider) rightward, each stays unchanged after a frame,
        // so the wind adds nothing at or beyond that speed.
        game.Player.Speed = game.Find<TheoCrystal>().Speed = new Vector2(200f, 0f);
        game.Find<Glider>().Speed = new Vector2(170f, 0f);

        game.Step();

        Assert.Equal(new Vector2(200f, 0f), game.Player.Speed);
        Assert.Equal(new Vector2(200f, 0f), game.Find<TheoCrystal>().Speed);
        Assert.Equal(new Vector2(170f, 0f), game.Find<Glider>().Speed);

        game.Player.Speed = Vector2.Zero;
        // StartDash sets Speed to (0, 240), so the player now moves down with no sideways speed.
        game.Player.StartDash(Vector2.UnitY);
        game.Find<TheoCrystal>().Speed = game.Find<Glider>().Speed = new Vector2(0f, 240f);
        game.Step();

        // The sideways push still applies in full while moving down, and the downward speed is
        // kept.
        Assert.Equal(23f, game.Player.Speed.X, 3);
        Assert.True(game.Player.Speed.Y > 0f);
        Assert.Equal(23f, game.Find<TheoCrystal>().Speed.X, 3);
        Assert.Equal(16f, game.Find<Glider>().Speed.X, 3);
    }

    [Fact]
    public void UpwardWindStopsAtItsCapAndItsBoostLingersAfterLeaving()
    {
        using Game game = new Game();
        // No values are given, so the generator uses its default direction, which pushes upward
        // here.
        game.Load(new Vector2(52f, 60f), new[] { Game.Data("MelbeRel/windGenerator", 40f, 40f, 64, 64) });
        game.Player.Speed = new Vector2(0f, -200f);

        game.Step();
        Assert.Equal(new Vector2(0f, -200f), game.Player.Speed);

        // x 200 is outside the field, which ends at 104; the speed still growing past -10 shows
        // the boost carries on after leaving.
        game.Player.Position = new Vector2(200f, 60f);
        game.Player.Speed = new Vector2(0f, -10f);
        game.Step();
        Assert.True(game.Player.Speed.Y < -10f);
    }

    [Fact]
    public void ForkliftDrivesWithTheInputStopsAtAWallJumpsAndHoldsThePlayer()
    {
        using Game game = new Game();
        // The rectangles are a floor at y 150, a 2 px step at x 120 to 140 and a wall starting at
        // x 200; the player starts apart from the forklift at (94, 150).
        game.Load(new Vector2(94f, 150f), new[] { Game.Data("MelbeRel/forklift_Ver4", 40f, 150f) }, new[] { new Rectangle(0, 150, 320, 30), new Rectangle(120, 148, 20, 2), new Rectangle(200, 0, 20, 150) });
        Forklift_Ver4 forklift = game.Find<Forklift_Ver4>();
        game.Step();
        Assert.Equal(new Vector2(40f, 150f), forklift.Position);
        // After one frame the player is held at (-6, -25) from the forklift, which has not moved.
        Assert.Equal(forklift.Position + new Vector2(-6f, -25f), game.Player.Position);

        Input.MoveX.Value = 1;
        bool climbedStep = false;
        // The for-loop's update part runs after each Step, so climbedStep records whether the
        // forklift stood on top of the step, at y 148, after any frame.
        for (int i = 0; i < 170; i++, climbedStep |= forklift.Y == 148f)
            game.Step();
        Assert.True(climbedStep);
        // It ends at x 168, stopped short of the wall at x 200, and back on the floor after
        // passing the step.
        Assert.Equal(new Vector2(168f, 150f), forklift.Position);
        Assert.Equal(forklift.Position + new Vector2(-6f, -25f), game.Player.Position);

        Input.Jump.Held = true;
        // With Jump held the forklift rises off the floor within two frames, and the player keeps
        // the same offset.
        game.Step(2);
        Assert.True(forklift.Y < 150f);
        Assert.Equal(forklift.Position + new Vector2(-6f, -25f), game.Player.Position);
    }

    [Theory]
    [InlineData("MelbeRel/radialForce")]
    [InlineData("MelbeRel/radialForce_Ver1")]
    public void RadialForcePullsAPlayerInsideItsSizeTowardTheCentreOnly(string id)
    {
        using Game game = new Game();
        // The centre is (160, 90) and the player 30 px to its right, within size 60, so the pull
        // points straight left with no vertical part.
        game.Load(new Vector2(190f, 90f), new[] { Game.Data(id, 160f, 90f, values: new { DHVersion = 1, size = 60f, strength = 26f }) });

        game.Step();
        Near(new Vector2(-52f, 0f), game.Player.Speed);

        // Now 90 px from the centre, beyond size 60, so no pull is applied.
        game.Player.Position = new Vector2(250f, 90f);
        game.Player.Speed = Vector2.Zero;
        game.Step();
        Assert.Equal(Vector2.Zero, game.Player.Speed);
    }

    [Theory]
    [InlineData(10f, 0f, 10f)]
    [InlineData(999f, 100f, 100f)]
    public void RadialForceClampsItsPullToMaxThenMin(float maxStrength, float minStrength, float pull)
    {
        using Game game = new Game();
        game.Load(new Vector2(190f, 90f), new[] { Game.Data("MelbeRel/radialForce_Ver1", 160f, 90f, values: new { strength = 26f, maxStrength, minStrength }) });

        game.Step();

        // In the first row the cap of 10 limits the pull; in the second the floor of 100 raises
        // it, and the minimum, applied after the maximum, decides the result.
        Near(new Vector2(-pull, 0f), game.Player.Speed);
    }

    [Fact]
    public void DashIntoRedTruckLaunchesThePlayerAndKnocksTheTruckAwayUntilItSpringsBack()
    {
        using Game game = new Game();
        game.Load(new Vector2(147f, 100f), new[] { Game.Data("MelbeRel/sanabiTruck", 200f, 90f, values: new { DHVersion = 3 }) });
        SanabiTruck_Ver3 truck = game.Find<SanabiTruck_Ver3>();

        game.Player.StartDash(Vector2.UnitX);
        // The dash into the truck, 53 px to the right of the player, throws the player back up and
        // to the left at (-336, -120).
        game.Step();

        Near(new Vector2(-336f, -120f), game.Player.Speed);
        Assert.Equal(Player.StLaunch, game.Player.StateMachine.State);
        // StartDash brought Dashes from 1 to 0, so 1 here means the hit gave the dash back.
        Assert.Equal(1, game.Player.Dashes);
        game.Step(30);
        // The truck is pushed more than 10 px right of its home within 30 frames and is back at
        // (200, 90) after 900 more.
        Assert.True(truck.X > 210f);
        game.Step(900);
        Assert.Equal(new Vector2(200f, 90f), truck.Position);
    }

    [Fact]
    public void DashIntoBlueTruckSendsItToItsNodeWhereItWaitsThenItReturns()
    {
        using Game game = new Game();
        // The node at (200, 30) lies 60 px straight above the truck.
        game.Load(new Vector2(147f, 100f), new[] { Game.Data("MelbeRel/sanabiTruck", 200f, 90f, values: new { DHVersion = 3 }, nodes: new[] { new Vector2(200f, 30f) }) });
        SanabiTruck_Ver3 truck = game.Find<SanabiTruck_Ver3>();

        game.Player.StartDash(Vector2.UnitX);
        game.Step(60);
        // At 60 frames the truck is still between home and the node, it reaches the node by frame
        // 140, still waits there at frame 290 and is home again by frame 490.
        Assert.InRange(truck.Y, 31f, 89f);
        game.Step(80);
        Assert.Equal(new Vector2(200f, 30f), truck.Position);
        game.Step(150);
        Assert.Equal(new Vector2(200f, 30f), truck.Position);
        game.Step(200);
        Assert.Equal(new Vector2(200f, 90f), truck.Position);
    }

    [Theory]
    [InlineData("MelbeRel/spinningPlatform", 112f, -390f, -140f, Player.StLaunch)]
    [InlineData("MelbeRel/spinningPlatformAlt", 88f, 390f, -140f, Player.StLaunch)]
    [InlineData("MelbeRel/spinningPlatformHalfturn", 90f, 0f, -400f, Player.StNormal)]
    public void GrabSwingsThePlatformAndThrowsATouchingPlayerOncePerSwing(string id, float x, float vx, float vy, int state)
    {
        using Game game = new Game();
        game.Load(new Vector2(x, 110f), new[] { Game.Data(id, 100f, 100f, values: new { DHVersion = -1 }) });
        // Starting with no dashes makes the later check of 1 show that the throw refilled the
        // dash.
        game.Player.Dashes = 0;

        game.Press(Input.Grab);
        // A player right of the platform centre at x 112 is thrown left at -390 by the normal
        // platform, one at x 88 is thrown right by the alt platform, and the half-turn platform
        // throws straight up at -400 without entering the launch state.
        Assert.Equal(new Vector2(vx, vy), game.Player.Speed);
        Assert.Equal(state, game.Player.StateMachine.State);
        Assert.Equal(1, game.Player.Dashes);

        game.Player.Position = new Vector2(x, 110f);
        game.Player.Speed = Vector2.Zero;
        // Put back on the same spot with Grab not pressed again, the player gets no speed over 10
        // frames, so each swing throws only once.
        game.Step(10);
        Assert.Equal(Vector2.Zero, game.Player.Speed);
    }

    [Theory]
    [InlineData("MelbeRel/spinningPlatform_Ver1")]
    [InlineData("MelbeRel/spinningPlatform_Ver3")]
    [InlineData("MelbeRel/spinningPlatform_Ver4")]
    [InlineData("MelbeRel/spinningPlatformAlt_Ver1")]
    [InlineData("MelbeRel/spinningPlatformAlt_Ver3")]
    [InlineData("MelbeRel/spinningPlatformAlt_Ver4")]
    [InlineData("MelbeRel/spinningPlatformHalfturn_Ver1")]
    [InlineData("MelbeRel/spinningPlatformHalfturn_Ver3")]
    [InlineData("MelbeRel/spinningPlatformHalfturn_Ver4")]
    public void PlatformStartingOffShowsTheFirstHue(string id)
    {
        using Game game = new Game();
        game.Load(new Vector2(20f, 20f), new[] { Game.Data(id, 100f, 100f, values: new { hueA = "#ff0000", hueB = "#0000ff" }) });
        // Taken as the first entity that is not the player, which is the platform since no
        // rectangles are loaded.
        Entity platform = game.Level.Entities.First(e => e is not Player);

        // Rendered before any Step, so the colour reflects the platform's starting, switched-off
        // state.
        platform.Render();

        // hueA, red, is the colour shown; hueB, blue, is not.
        Assert.Equal(new Color(255, 0, 0), platform.Components.OfType<Sprite>().First().Color);
    }

    [Theory]
    [InlineData(false, 110f, -400f)]
    [InlineData(true, 90f, 400f)]
    public void ReturnSwingThrowsUpOrDownAsThePlatformFaces(bool upsideDown, float y, float vy)
    {
        using Game game = new Game();
        game.Load(new Vector2(112f, y), new[] { Game.Data("MelbeRel/spinningPlatform", 100f, 100f, values: new { DHVersion = -1, upsideDown }) });
        // The first grab swings the platform out; after 30 frames the second grab is the return
        // swing.
        game.Press(Input.Grab);
        game.Step(30);
        game.Player.Position = new Vector2(112f, y);
        game.Player.Speed = Vector2.Zero;

        game.Press(Input.Grab);

        // The return swing throws up at -400 from below the platform, or down at +400 from above
        // it when upsideDown is set.
        Assert.Equal(vy, game.Player.Speed.Y);
    }

    [Theory]
    [InlineData(19f, true)]
    [InlineData(20f, false)]
    public void StaminaGateKillsAPlayerInsideWithStaminaUnder20(float stamina, bool dies)
    {
        using Game game = new Game();
        // The gate covers x 100 to 116 and y 100 to 132, and the player at (108, 120) stands
        // inside it.
        game.Load(new Vector2(108f, 120f), new[] { Game.Data("MelbeRel/staminaGate", 100f, 100f, 16, 32) });
        Player player = game.Player;
        player.Stamina = stamina;

        game.Step(2);

        // The rows sit on the boundary: stamina 19 kills the player and plays the light-wall
        // sound, 20 does neither.
        Assert.Equal(dies, player.Dead);
        Assert.Equal(dies, Audio.Played.Contains("event:/game/05_mirror_temple/seeker_hit_lightwall"));
    }

    [Fact]
    public void CrushMoveBlockVersion4MovesAlongADashUntilASolidStopsIt()
    {
        using Game game = new Game();
        // The 24 by 24 block starts at x 150, 4 px right of the player, with a wall whose left
        // edge is at x 250.
        game.Load(new Vector2(146f, 100f), new[] { Game.Data("MelbeRel/crushMoveBlock", 150f, 80f, 24, 24, new { DHVersion = 4 }) }, new[] { new Rectangle(250, 0, 20, 180) });
        CrushMoveBlock_Ver4 block = game.Find<CrushMoveBlock_Ver4>();

        game.Player.StartDash(Vector2.UnitX);
        game.Step(10);
        // After 10 frames of the dash the block has moved 36 px right.
        Assert.Equal(186f, block.X);
        game.Step(50);

        // It stops at x 226, where its right edge, 226 + 24, meets the wall at 250; y never
        // changes.
        Assert.Equal(new Vector2(226f, 80f), block.Position);
    }

    [Theory]
    [InlineData(null, 1)]
    [InlineData(3, 3)]
    public void VersionControlMarkerIsPlacedWithItsOverride(int? value, int expected)
    {
        using Game game = new Game();
        // Passing null values leaves DHVersionOverride unset, which the first row expects to read
        // as version 1.
        game.Load(new Vector2(20f, 20f), new[] { Game.Data("MelbeRel/DHVersionControl", 60f, 40f, values: value == null ? null : new { DHVersionOverride = value }) });

        DHVersionControl marker = game.Find<DHVersionControl>();

        Assert.Equal(new Vector2(60f, 40f), marker.Position);
        Assert.Equal(expected, marker.version);
    }

    [Theory]
    [InlineData("MelbeRel/radialForce_Ver1")]
    [InlineData("MelbeRel/staminaGate_Ver1")]
    [InlineData("MelbeRel/forklift_Ver4")]
    [InlineData("MelbeRel/spinningPlatform_Ver4")]
    [InlineData("MelbeRel/spinningPlatformAlt_Ver4")]
    [InlineData("MelbeRel/spinningPlatformHalfturn_Ver4")]
    [InlineData("MelbeRel/dupeBooster")]
    public void EntitiesKeepRunningWithNoPlayer(string id)
    {
        using Game game = new Game();
        game.Load(new Vector2(20f, 20f), new[] { Game.Data(id, 100f, 100f, 16, 16) });
        // The player is removed before any frame and Grab is held, so each entity's update runs
        // with Grab pressed and no player in the level for three frames.
        game.Player.RemoveSelf();
        Input.Grab.Held = true;

        game.Step(3);

        // The null player shows the removal took effect, so the frames above really ran without
        // one.
        Assert.Null(game.Player);
    }

    [Theory]
    [InlineData("#1a2b3c")]
    [InlineData("1a2b3c")]
    public void ColorFromHexReadsSixDigitsWithOrWithoutHash(string hex)
    {
        // Every public static ColorFromHex found on any type in the entities' assembly is
        // collected, so each copy of the reader is checked.
        MethodInfo[] readers = typeof(StaminaGate_Ver1).Assembly.GetTypes().Select(t => t.GetMethod("ColorFromHex", BindingFlags.Public | BindingFlags.Static)).Where(m => m != null).ToArray();

        Assert.NotEmpty(readers);
        // Both the hashed and the bare six-digit form must give red 0x1a, green 0x2b and blue
        // 0x3c.
        Assert.All(readers, m => Assert.Equal(new Color(0x1a, 0x2b, 0x3c), (Color)m.Invoke(null, new object[] { hex })));
    }
}
