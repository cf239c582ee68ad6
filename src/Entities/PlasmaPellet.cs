/*
 * Moves a plasma projectile in three sub-steps per frame and resolves what it strikes. An enemy
 * takes damage, a close BadelineOldsite is removed and a seeker is bounced. On a solid, the
 * nearest dash switch, dash block or falling block the pellet overlaps is activated, broken or
 * triggered before the pellet removes itself. Added records the spawn point and adds a companion
 * PlasmaPelletTrail, which reads this pellet's Position and spawn to draw a fading line. The
 * pellet also ends itself once that trail's alpha goes below zero.
 */
using System;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Celeste.Mod.WeaponryAPI;
using Celeste.Mod.WeaponryAPI.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.MelbeRel.Entities;

public class PlasmaPellet : Entity
{
    Player player;
    PlasmaPelletTrail child;
    
    public Vector2 Speed = Vector2.Zero;
    public float gravity = 0f;
    public Vector2 spawn = Vector2.Zero;
    Sprite sprite;
    
    /// <summary>
    /// P_Trail is emitted behind the pellet on every sub-step; P_Spawn is emitted ten times where
    /// the pellet appears.
    /// </summary>
    public static ParticleType P_Trail = new ParticleType(ParticleTypes.Dust) {
        Color = Color.Orange * 0.2f,
        Size = 2f,
        SizeRange = 1f,
        LifeMin = 0.3f,
        LifeMax = 0.5f,
        SpeedMin = 20,
        SpeedMax = 40,
        DirectionRange = (float)Math.PI/4f,
        FadeMode = ParticleType.FadeModes.Linear,
        Acceleration = Vector2.Zero
    };
    public static ParticleType P_Spawn = new ParticleType(ParticleTypes.Dust) {
        Color = Color.White * 0.2f,
        Size = 0.7f,
        SizeRange = 0.4f,
        LifeMin = 1f,
        LifeMax = 2.5f,
        SpeedMin = 20,
        SpeedMax = 40,
        DirectionRange = (float)Math.PI/4f,
        FadeMode = ParticleType.FadeModes.Linear,
        Acceleration = Vector2.Zero
    };
    public PlasmaPellet(EntityData data, Vector2 offset) : base(data.Position + offset) {
        sprite = GFX.SpriteBank.Create("dh_plasma");
        sprite.Play("pellet");

        // A 2×2 hitbox centered on Position, so only a near-direct overlap counts as a hit.
        Collider = new Hitbox(2f, 2f, -1f, -1f);

        // The trail is a separate entity linked back to this pellet; it only joins the scene in
        // Added.
        child = new();
        child.parent = this;
    }

    public override void Added(Scene scene) {
        // spawn must be set before the trail is added, because the trail's line runs from the
        // current position back to it.
        spawn = Position;
        scene.Add(child);
        base.Added(scene);

        player = Scene.Tracker.GetEntity<Player>();

        for(int i = 0; i < 10; i++) {
            (Scene as Level).ParticlesFG.Emit(P_Spawn, Position);
        }
    }

    public override void Update() {
        // Three sub-steps per frame: at 450 px/s and 60 fps the pellet moves 2.5 px per step
        // instead of 7.5, so it is less likely to skip past thin walls and hitboxes. The steps
        // stop once the pellet has hit something.
        bool removed = false;
        for(int i = 0; i < 3 && !removed; i++) {
            (Scene as Level).ParticlesBG.Emit(P_Trail, Position);
            Position += Speed * Engine.DeltaTime / 3f;

            float closestDistance = 99999f;
            // An overlapping enemy takes 10 generic damage and the pellet is removed at once;
            // break skips the remaining sub-steps.
            Enemy enemyCol = CollideFirst<Enemy>();
            if (enemyCol != null) {
                enemyCol.Damage(this, 10, Enemy.DamageType.Generic, 1f);
                RemoveSelf();
                break;
            }
            if (CollideCheck<Solid>()) {
                // On hitting a solid, the pellet is pushed a further full frame of movement, 7.5
                // px at 450 px/s and 60 fps, so it can reach into the switch, block or falling
                // block it struck before the overlap tests below.
                Position += Speed * Engine.DeltaTime;

                try {
                    // Each search picks only the entity whose Position is nearest by squared
                    // distance, then tests that one for overlap. Any exception is swallowed, so
                    // the pellet is still removed below.
                    DashSwitch closest = null;
                    foreach (DashSwitch item in Scene.Tracker.GetEntities<DashSwitch>()) {
                        float dist = Vector2.DistanceSquared(Position, item.Position);
                        if (dist < closestDistance) {
                            closestDistance = dist;
                            closest = item;
                        }
                    }

                    if (closest != null && CollideCheck(closest)) {
                        closest.OnDashed(player, closest.pressDirection);
                    }
                }
                catch {}

                closestDistance = 99999f;
                try {
                    DashBlock closest = null;
                    foreach (DashBlock item in Scene.Tracker.GetEntities<DashBlock>()) {
                        float dist = Vector2.DistanceSquared(Position, item.Position);
                        if (dist < closestDistance) {
                            closestDistance = dist;
                            closest = item;
                        }
                    }

                    if (closest != null && CollideCheck(closest)) {
                        closest.Break(closest.Position, Speed, true, true);
                    }
                }
                catch {}

                closestDistance = 99999f;
                try {
                    FallingBlock closest = null;
                    foreach (FallingBlock item in Scene.Tracker.GetEntities<FallingBlock>()) {
                        float dist = Vector2.DistanceSquared(Position, item.Position);
                        if (dist < closestDistance) {
                            closestDistance = dist;
                            closest = item;
                        }
                    }

                    if (closest != null && CollideCheck(closest)) {
                        closest.Triggered = true;
                    }
                }
                catch {}

                // removed is set instead of breaking, so the Badeline, Seeker and enemy checks
                // below still run once for this sub-step before the loop ends.
                RemoveSelf();
                removed = true;
            }
            closestDistance = 99999f;
            try {
                BadelineOldsite closest = null;
                foreach (BadelineOldsite item in Scene.Tracker.GetEntities<BadelineOldsite>()) {
                    float dist = Vector2.DistanceSquared(Position, item.Position);
                    if (dist < closestDistance) {
                        closestDistance = dist;
                        closest = item;
                    }
                }

                // closestDistance is squared, so 300 means within about 17.3 px; no overlap is
                // needed.
                if (closest != null && closestDistance < 300) {
                    closest.RemoveSelf();
                    RemoveSelf();
                    break;
                }
            }
            catch {}
            closestDistance = 99999f;
            try {
                Seeker closest = null;
                foreach (Seeker item in Scene.Tracker.GetEntities<Seeker>()) {
                    float dist = Vector2.DistanceSquared(Position, item.Position);
                    if (dist < closestDistance) {
                        closestDistance = dist;
                        closest = item;
                    }
                }

                if (closest != null && CollideCheck(closest)) {
                    // A hit seeker reacts as if the player had bounced on it.
                    closest.GotBouncedOn(player);
                    RemoveSelf();
                    break;
                }
            }
            catch {}
            closestDistance = 99999f;
            try {
                Enemy closest = null;
                foreach (Entity item in Scene.Entities) {
                    if (item is Enemy enemy) {
                        float dist = Vector2.DistanceSquared(Position, enemy.Position);
                        if (dist < closestDistance) {
                            closestDistance = dist;
                            closest = enemy;
                        }
                    }
                }

                if (closest != null && CollideCheck(closest)) {
                    // This scan covers all scene entities: the nearest enemy, if overlapped, takes
                    // 6 explosion damage.
                    closest.Damage(this, 6f, Enemy.DamageType.Explosion, 0.1f);
                    RemoveSelf();
                    break;
                }
            }
            catch {}
        }

        base.Update();

        // The trail's alpha drops by one per second, so this caps the pellet's life at about one
        // second even if it hits nothing.
        if (child.alpha < 0) RemoveSelf();
    }

    public override void Render() {
        // The sprite is not a component, so it is positioned and drawn by hand here.
        sprite.RenderPosition = Position;

        base.Render();
        sprite.Render();
    }
}

/// <summary>
/// A fading line from the pellet's spawn point to its current position. It outlives the pellet and
/// keeps drawing to the pellet's last Position until it removes itself.
/// </summary>
public class PlasmaPelletTrail : Entity
{
    public float alpha = 1f;
    public PlasmaPellet parent;

    public override void Render() {
        // A wide dark line sits under a thin light one, with both colour and width scaled by
        // alpha.
        Draw.Line(parent.Position, parent.spawn, Calc.HexToColor("ef7000") * alpha, 4f * alpha);
        Draw.Line(parent.Position, parent.spawn, Calc.HexToColor("ffce6d") * alpha, 1.5f * alpha);
        base.Render();
    }

    public override void Update() {
        alpha -= Engine.DeltaTime;
        // Removal waits until alpha is below -0.1, slightly after the pellet ends at alpha below
        // 0.
        if (alpha < -0.1) RemoveSelf();

        base.Update();
    }
}
