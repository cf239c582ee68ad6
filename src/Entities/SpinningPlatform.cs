/*
 * Picks which numbered SpinningPlatform implementation to spawn from the DHVersion field, adds it
 * at this entity's position and then removes itself.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Celeste;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.MelbeRel.Entities; 

[CustomEntity("MelbeRel/spinningPlatform")]
public class SpinningPlatform : Entity
{
    private int version;
    private EntityData parameters;

    public SpinningPlatform(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        version = data.Int("DHVersion", 1);
        parameters = data; //压缩方式为将data内容赋值到传递的实体内，所以直接传递data即可
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);

        Entity e = null;

        // -1 means the newest version: the large value selects the highest key.
        if (version == -1)
        {
            version = 999999999;
        }

        var versions = new Dictionary<int, Func<Entity>>
        {
            { 1, () => new SpinningPlatform_Ver1(parameters, Position) },
            { 3, () => new SpinningPlatform_Ver3(parameters, Position) },
            { 4, () => new SpinningPlatform_Ver4(parameters, Position) }
        };

        int selectedVersion = -1;
        // Picks the highest key not above version, e.g. 2 gives 1 and 7 gives 4; below 1 no key
        // matches and only an error is logged.
        foreach (var key in versions.Keys)
        {
            if (key <= version && key > selectedVersion)
                selectedVersion = key;
        }

        if (selectedVersion != -1)
        {
            e = versions[selectedVersion]();
            // The chosen constructor adds data.Position to the offset it receives, which is
            // already Position, so the position is reset here.
            e.Position = Position;
            scene.Add(e);
        }
        else
        {
            Logger.Log("ERROR", $"[MelbeRel] No valid version found for MelbeRel Version {version}. SpinningPlatform failed to spawn.");
        }

        RemoveSelf();
    }
}
