/*
 * A map entity that only holds DHVersionOverride (default 1) in its public version field.
 */
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.MelbeRel.Entities;

[CustomEntity("MelbeRel/DHVersionControl")]
public class DHVersionControl(EntityData data, Vector2 offset) : Entity(data.Position + offset) {
    public int version = data.Int("DHVersionOverride", 1);
}
