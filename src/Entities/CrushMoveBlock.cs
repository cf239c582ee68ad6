/*
 * Stands in for a crush move block placed in a map. It reads a version number, and once added to a
 * scene it spawns the newest implementation whose version does not exceed it, then removes itself.
 */
using System;
using System.Collections.Generic;
using Celeste.Mod.MelbeRel;
using Celeste.Mod.MelbeRel.Entities;
using Celeste.Mod.Entities;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Celeste.Mod;

namespace Celeste.Mod.MelbeRel.Entities;

[CustomEntity("MelbeRel/crushMoveBlock")]
public class CrushMoveBlock : Entity
{
    int version;
    EntityData parameters;
    public CrushMoveBlock(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        // Maps without the field get version 1, which is below every key in the map below, so they
        // spawn nothing.
        version = data.Int("DHVersion", 1);
        parameters = data;
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);

        Entity entity = null;
        // -1 means "use the newest", since this huge value is at or above every key.
        if (version == -1)
        {
            version = 999999999;
        }

        // map each version number to a function that creates the appropriate object
        var versionMap = new Dictionary<int, Func<Entity>>
        {
            { 4,  () => new CrushMoveBlock_Ver4(parameters, Position) },
        };

        // find the highest version number that is not higher than the target version
        int bestVersion = -1;
        // Example: version 5 picks 4, while version 3 finds no key and leaves -1.
        foreach (var key in versionMap.Keys)
        {
            if (key <= version && key > bestVersion)
                bestVersion = key;
        }

        if (bestVersion != -1)
        {
            entity = versionMap[bestVersion]();
            entity.Position = Position;
            scene.Add(entity);
        }
        else
        {
            Logger.Log(LogLevel.Verbose, "ERROR", $"[MelbeRel] No valid version found for MelbeRel Version {version}. CrushMoveBlock failed to spawn.");
        }

        // Runs on both paths, so this placeholder never stays in the scene.
        RemoveSelf();
    }
    private Entity CreateLatest() => new CrushMoveBlock_Ver4(parameters, Position);
}
