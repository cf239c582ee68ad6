/*
 * A square target enemy for the weapons library that draws its hitbox red while its damage
 * cooldown runs and white otherwise.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.WeaponryAPI;
using Celeste.Mod.Entities;


namespace Celeste.Mod.MelbeRel.Entities;

[Tracked(true)]
[CustomEntity("MelbeRel/Dummy")]
public class Dummy : WeaponryAPI.Enemy
{
    public Dummy(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        // A 16-by-16 box centred on the entity's position.
        Collider = new Hitbox(16f, 16f, -8f, -8f);

        behaviour = WeaponryAPI.Enemy.Behaviour.aiPosition;
    }

    public override void Update()
    {
        base.Update();
    }

    public override void Render()
    {
        base.Render();
        if (damageCooldown > 0f) {
            Draw.Rect(Collider, Color.Red);
        }
        else {
            Draw.Rect(Collider, Color.White);
        }
    }
}
