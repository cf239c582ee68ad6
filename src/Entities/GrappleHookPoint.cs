/*
 * Serves as a grab point the hook can latch onto, either placed in a map or thrown by the hook.
 * Each frame it damps its speed, applies gravity and moves.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework.Graphics;

namespace Celeste.Mod.MelbeRel.Entities;

[CustomEntity("MelbeRel/grappleHookPoint")]
public class GrappleHookPoint : Entity {
    private Sprite sprite;
    public Vector2 Speed = Vector2.Zero;
    public float life = -1f;
    public float gravity = 0f;
    public GrappleHookPoint(EntityData data, Vector2 offset) : base(data.Position + offset) {
        sprite = GFX.SpriteBank.Create("dh_grapple");
        sprite.Play("hookpoint");
        Collider = new Hitbox(14, 14, -7, -7);
    }

    public override void Update() {
        // Dividing by 1 + 2·dt slows it by about 3% per frame at 60 fps.
        Speed /= 2f * Engine.DeltaTime + 1f;
        Speed.Y += gravity * Engine.DeltaTime;
        Position += Speed * Engine.DeltaTime;
        base.Update();
        // The default life of -1 means the point never expires.
        if (life > 0f) {
            life -= Engine.DeltaTime;
            if (life < 0f) {
                RemoveSelf();
            }
        }
    }
    public override void Render() {
        sprite.RenderPosition = Position;
        base.Render();
        sprite.Render();
    }
}
