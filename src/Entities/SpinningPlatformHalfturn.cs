/*
 * Stands in for a versioned half-turn platform. When added, it builds the highest registered
 * version not above DHVersion at its own position, adds that platform to the scene and then
 * removes itself.
 */
using System;
using System.Collections.Generic;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.MelbeRel.Entities;

[CustomEntity("MelbeRel/spinningPlatformHalfturn")]
public class SpinningPlatformHalfturn : Entity
{
    private int version;
    private EntityData parameters;
    
    public SpinningPlatformHalfturn(EntityData data, Vector2 offset)
        : base(data.Position + offset)
    {
        this.version = data.Int("DHVersion", 1);
        this.parameters = data;
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        Entity spinningPlatform = null;
        // -1 asks for the newest registered version.
        if (version == -1)
        {
            version = 999999999;
        }

        Dictionary<int, Func<Entity>> compatVersions = new Dictionary<int, Func<Entity>>
        {
            { 1, () => new SpinningPlatformHalfturn_Ver1(parameters, Position) },
            { 3, () => new SpinningPlatformHalfturn_Ver3(parameters, Position) },
            { 4, () => new SpinningPlatformHalfturn_Ver4(parameters, Position) }
        };

        // Example: DHVersion 2 yields 1 and 7 yields 4. A DHVersion of 0 matches none, so only the
        // log line runs.
        int validVersion = -1;

        foreach (int v in compatVersions.Keys)
        {
            if (v <= version && v > validVersion)
            {
                validVersion = v;
            }
        }

        if (validVersion != -1)
        {
            spinningPlatform = compatVersions[validVersion]();
            // The chosen constructor adds data.Position to this.Position, which already includes
            // it, so the position is set again here.
            spinningPlatform.Position = this.Position;
            scene.Add(spinningPlatform);
        }
        else
        {
            Logger.Log(LogLevel.Verbose, "ERROR", "[MelbeRel] No valid version found for MelbeRel Version " + version + ". SpinningPlatformHalfturn failed to spawn.");
        }

        RemoveSelf();
    }
}
