/*
 * Checks the versioned entity loaders. Each id is placed with a DHVersion value, and the test
 * compares the class that actually spawned, its position and whether a spawn failure was logged.
 */
using System.Linq;
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace MelbeRel.Tests;

public class LoaderTests
{
    /// <summary>
    /// Each versioned loader puts in its place the highest registered version not above DHVersion
    /// (-1: the newest); below the lowest nothing is placed and a log line names the entity.
    /// </summary>
    [Theory]
    [InlineData("MelbeRel/radialForce", 5, "RadialForce_Ver1")]
    [InlineData("MelbeRel/radialForce", -1, "RadialForce_Ver1")]
    [InlineData("MelbeRel/radialForce", 0, null)]
    [InlineData("MelbeRel/sanabiTruck", 3, "SanabiTruck_Ver3")]
    [InlineData("MelbeRel/sanabiTruck", -1, "SanabiTruck_Ver3")]
    [InlineData("MelbeRel/sanabiTruck", 2, null)]
    [InlineData("MelbeRel/staminaGate", 1, "StaminaGate_Ver1")]
    [InlineData("MelbeRel/staminaGate", -1, "StaminaGate_Ver1")]
    [InlineData("MelbeRel/staminaGate", 0, null)]
    [InlineData("MelbeRel/crushMoveBlock", 5, "CrushMoveBlock_Ver4")]
    [InlineData("MelbeRel/crushMoveBlock", -1, "CrushMoveBlock_Ver4")]
    [InlineData("MelbeRel/crushMoveBlock", 1, null)]
    [InlineData("MelbeRel/spinningPlatform", 2, "SpinningPlatform_Ver1")]
    [InlineData("MelbeRel/spinningPlatform", 3, "SpinningPlatform_Ver3")]
    [InlineData("MelbeRel/spinningPlatform", 5, "SpinningPlatform_Ver4")]
    [InlineData("MelbeRel/spinningPlatform", -1, "SpinningPlatform_Ver4")]
    [InlineData("MelbeRel/spinningPlatform", 0, null)]
    [InlineData("MelbeRel/spinningPlatformAlt", 2, "SpinningPlatformAlt_Ver1")]
    [InlineData("MelbeRel/spinningPlatformAlt", 3, "SpinningPlatformAlt_Ver3")]
    [InlineData("MelbeRel/spinningPlatformAlt", 5, "SpinningPlatformAlt_Ver4")]
    [InlineData("MelbeRel/spinningPlatformAlt", -1, "SpinningPlatformAlt_Ver4")]
    [InlineData("MelbeRel/spinningPlatformAlt", 0, null)]
    [InlineData("MelbeRel/spinningPlatformHalfturn", 2, "SpinningPlatformHalfturn_Ver1")]
    [InlineData("MelbeRel/spinningPlatformHalfturn", 3, "SpinningPlatformHalfturn_Ver3")]
    [InlineData("MelbeRel/spinningPlatformHalfturn", 5, "SpinningPlatformHalfturn_Ver4")]
    [InlineData("MelbeRel/spinningPlatformHalfturn", -1, "SpinningPlatformHalfturn_Ver4")]
    [InlineData("MelbeRel/spinningPlatformHalfturn", 0, null)]
    public void LoaderPlacesTheHighestVersionNotAboveDHVersion(string id, int version, string expected)
    {
        using Game game = new Game();
        // The player spawns at (20, 20), away from the 16x16 entity at (120, 60). The anonymous
        // object's DHVersion property becomes the entity's DHVersion value.
        game.Load(new Vector2(20f, 20f), new[] { Game.Data(id, 120f, 60f, 16, 16, new { DHVersion = version }) });

        // This takes everything in the room except the player, so the loader must add exactly one
        // entity or none.
        Entity[] placed = game.Level.Entities.Where(e => e is not Player).ToArray();
        // The logged name is the id after its nine-character prefix, with the first letter raised:
        // "MelbeRel/radialForce" gives "RadialForce".
        string name = char.ToUpperInvariant(id[9]) + id[10..];

        Assert.Equal(expected == null ? [] : new[] { expected }, placed.Select(e => e.GetType().Name));
        // The failure line must be logged exactly when nothing was placed.
        Assert.Equal(expected == null, game.Log.ToString().Contains($"{name} failed to spawn"));
        if (expected != null)
            Assert.Equal(new Vector2(120f, 60f), placed[0].Position);
    }
}
