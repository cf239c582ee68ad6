/*
 * Acts as a grappling hook weapon that follows the player and runs one coroutine, a state machine
 * driven by `state`: held, flying, then attached. While held, releasing right click throws a
 * GrappleHookPoint anchor at the cost of a dash, and pressing left click fires the hook toward the
 * cursor. In flight, each frame checks several kinds of target in a fixed order, and a later kind
 * overrides an earlier one. Once attached, the hook limits the player to a rope of length
 * `maxDistance` and can pull the player, reel in, drag objects or damage enemies. It releases on
 * button input, in a cutscene, on closing in, or when the target is removed.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;

using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;
using Celeste.Mod.MelbeRel;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Celeste.Mod.WeaponryAPI.Entities;
using Celeste.Mod.WeaponryAPI;

namespace Celeste.Mod.MelbeRel.Entities;

public class GrappleHook : Weapon {
    private Sprite sprite;
    private Glider glider;
    // 0 = Holding, 1 = Projectile, 2 = Hooked
    private int state = 0;
    /// <summary>
    /// Rope length in world units. It is set to the hook-to-player distance at the moment of
    /// contact and shortened while reeling in.
    /// </summary>
    private float maxDistance = 0f;
    /// <summary>
    /// The 4x4 hitbox, centred on Position, is what the CollideFirst checks during flight use. All
    /// behaviour runs in the RunLoop coroutine.
    /// </summary>
    public GrappleHook(EntityData data, Vector2 offset) : base(data.Position + offset) {
        Collider = new Hitbox(4, 4, -2, -2);
        sprite = GFX.SpriteBank.Create("dh_grapple");
        Add(new Coroutine(RunLoop()));
        Depth = -50000;
    }
    private IEnumerator RunLoop() {
        Vector2 targetOffset = Vector2.Zero;
        Entity hit = null;
        Entity hitEnemy = null;
        Entity hitCarryable = null;
        Entity hitRangeTarget = null;
        bool hitInRange = false;
        // The player and level are looked up once, when the coroutine first runs, and then reused
        // every frame.
        Player player = Scene.Tracker.GetEntity<Player>();
        Level level = Scene as Level;
        bool throwArmed = true;
        while (true) {
        Vector2 mousePosition = Cursor.MousePosition;
             if (state == 0) {
                 if (player != null) {
                     // While held, the hook sits 7 units above the player's position, the same
                     // point the rope is drawn to in Render.
                     Position = player.Position;
                     Position.Y -= 7;
                     // Pressing arms a throw, and releasing performs it. Left click clears
                     // throwArmed, so a press that overlaps firing the hook does not also throw.
                     if (((MInput.Mouse.PressedRightButton || WeaponryAPIModule.Settings.RightClickAlternative.Pressed) && player.Dashes > 0)&& player != null) {
                        Audio.Play("event:/melberel_unsheath_hookpoint");
                        throwArmed=true;
                     }
                     if (((MInput.Mouse.ReleasedRightButton || WeaponryAPIModule.Settings.RightClickAlternative.Released) && player.Dashes > 0) && throwArmed && player != null) {
                         Audio.Play("event:/melberel_release_hookpoint");
                         var anchor = new GrappleHookPoint(new EntityData(), Vector2.Zero);
                         anchor.Position = player.Position;
                         // The aim point is the cursor moved 8 units down. The same offset is used
                         // when firing the hook itself.
                         float hookAngle = Calc.Angle(player.Position, new Vector2(mousePosition.X, mousePosition.Y + 8));
                         // Launch velocity is 400 units along the aim plus the player's own
                         // velocity, so aiming straight right while standing gives (400, 0).
                         anchor.Speed = new Vector2((float)Math.Cos(hookAngle), (float)Math.Sin(hookAngle)) * 400f + player.Speed;
                         anchor.gravity = 100f;
                         // A positive life makes the anchor remove itself after 3 seconds (see
                         // GrappleHookPoint.Update).
                         anchor.life = 3f;
                         level.Add(anchor);
                         player.Dashes--;
                         anchor = null;
                     }
                     // The flight direction is stored in sprite.Rotation. It drives the movement
                     // in each substep and the 9-unit push on contact.
                     if ((MInput.Mouse.PressedLeftButton || WeaponryAPIModule.Settings.LeftClickAlternative.Pressed) && player.StateMachine.State != Player.StDreamDash) {
                        state = 1;
                        sprite.Rotation = Calc.Angle(player.Position, new Vector2(mousePosition.X, mousePosition.Y + 8f));
                        throwArmed = false;
                    }
                }
            }
            if (state == 1 && player != null) {
                bool flying = true;
                float travel = 0f;
                glider = null;
                hitRangeTarget = null;
                while (flying) {
                    if (level.InCutscene)
                        state = 0;

                    // Each frame moves the hook in 14 substeps and checks for targets after each
                    // one. At 60 fps a substep covers 2 units, so once travel passes 200 the
                    // flight ends on the 101st substep, partway through the 8th frame.
                    for (int index = 0; index < 14; ++index) {
                        if (flying && player != null) {
                            travel += Engine.DeltaTime * 120f;
                            Position.X += (float)Math.Cos(sprite.Rotation) * Engine.DeltaTime * 120f;
                            Position.Y += (float)Math.Sin(sprite.Rotation) * Engine.DeltaTime * 120f;
                            if (travel > 200f)
                                flying = false;

                            // Solids, jump-throughs and the two static spinners are tested with
                            // the hitbox. The remaining kinds are point checks over every entity
                            // of that type, and each loop can overwrite what an earlier loop
                            // found.
                            hit = CollideFirst<Solid>(Position);
                            if (hit == null) hit = CollideFirst<JumpThru>(Position);
                            if (hit == null) hit = CollideFirst<CrystalStaticSpinner>(Position);
                            if (hit == null) hit = CollideFirst<DustStaticSpinner>(Position);
                            if (hit == null) {
                                foreach (DustRotateSpinner rotateSpinner in Scene.Entities.FindAll<DustRotateSpinner>()) {
                                    if (rotateSpinner.CollidePoint(Position)) {
                                        hit = rotateSpinner;
                                        break;
                                    }
                                }

                                foreach (DustTrackSpinner trackSpinner in Scene.Entities.FindAll<DustTrackSpinner>()) {
                                    if (trackSpinner.CollidePoint(Position)) {
                                        hit = trackSpinner;
                                        break;
                                    }
                                }

                                foreach (GrappleHookPoint grapple in Scene.Entities.FindAll<GrappleHookPoint>()) {
                                    if (grapple.CollidePoint(Position)) {
                                        hit = grapple;
                                        break;
                                    }
                                }

                                foreach (FireBall fire in Scene.Entities.FindAll<FireBall>()) {
                                    if (fire.CollidePoint(Position)) {
                                        hit = fire;
                                        break;
                                    }
                                }
                            }
                            
                            if (hit != null) {
                                hitEnemy = null;
                                hitCarryable = null;
                                flying = false;
                                // The offset is taken before the 9-unit push, so while attached
                                // the hook stays at the contact point on a moving target (see the
                                // state-2 step).
                                targetOffset = Position - hit.Position;
                                maxDistance = Vector2.Distance(Position, player.Position);
                                state = 2;
                                Position.X += (float)Math.Cos(sprite.Rotation) * 9f;
                                Position.Y += (float)Math.Sin(sprite.Rotation) * 9f;
                                Audio.Play("event:/melberel_grapple_land");
                            }

                            // Any exception here, such as one from an entity without a collider,
                            // quietly ends the enemy scan for this substep.
                            try {
                                hitEnemy = CollideFirst<FinalBoss>(Position);
                                if (hitEnemy == null) hitEnemy = CollideFirst<FlyFeather>(Position);
                                if (hitEnemy == null) {
                                    foreach (Entity en in Scene.Entities) {
                                        if (en is Enemy && en.Collider.Collide(Position)) {
                                            hitEnemy = en;
                                            break;
                                        }
                                    }
                                }
                            } catch {}

                            // An enemy found in the same substep replaces a terrain hit and resets
                            // the rope length from the current position.
                            if (hitEnemy != null) {
                                hit = null;
                                hitCarryable = null;
                                flying = false;
                                targetOffset = Position - hitEnemy.Position;
                                maxDistance = Vector2.Distance(Position, player.Position);
                                state = 2;
                                Position.X += (float)Math.Cos(sprite.Rotation) * 9f;
                                Position.Y += (float)Math.Sin(sprite.Rotation) * 9f;
                                Audio.Play("event:/melberel_grapple_land");
                            }
                            
                            // Range targets use distance instead of collision: 10 units for
                            // boosters and fling birds, 15 for the rest. Every match overwrites
                            // hitRangeTarget, so the last one in entity order wins.
                            hitInRange = false;
                            try {
                                foreach (Entity en in level.Entities) {
                                    if (en is Booster booster) {
                                        if (Vector2.Distance(booster.Position, Position) <= 10){
                                            hitInRange = true;
                                            hitRangeTarget = en;
                                            flying = false;
                                        }
                                    } if (en is BadelineBoost badelineBoost) {
                                        if (Vector2.Distance(badelineBoost.Position, Position) <= 15){
                                            hitInRange = true;
                                            hitRangeTarget = en;
                                            flying = false;
                                        }
                                    } if (en is FlingBird flingBird) {
                                        if (Vector2.Distance(flingBird.Position, Position) <= 10){
                                            hitInRange = true;
                                            hitRangeTarget = en;
                                            flying = false;
                                        }
                                    } if (en is Bumper bumper) {
                                        if (Vector2.Distance(bumper.Position, Position) <= 15){
                                            hitInRange = true;
                                            flying = false;
                                            hitRangeTarget = en;
                                        }
                                    } if (en is Snowball snowball) {
                                        if (Vector2.Distance(snowball.Position, Position) <= 15){
                                            hitInRange = true;
                                            flying = false;
                                            hitRangeTarget = en;
                                        }
                                    } if (en is Puffer puffer) {
                                        if (Vector2.Distance(puffer.Position, Position) <= 15){
                                            hitInRange = true;
                                            flying = false;
                                            hitRangeTarget = en;
                                        }
                                    } if (en is Refill refill) {
                                        // A refill in range that is not respawning is collected
                                        // for the player without stopping the hook.
                                        if (Vector2.Distance(refill.Position, Position) <= 15 && refill.respawnTimer <= 0){
                                            refill.OnPlayer(player);
                                        }
                                    } if (en is WarpHook warpHook) {
                                        if (Vector2.Distance(warpHook.Position, Position) <= 15){
                                            hitInRange = true;
                                            flying = false;
                                            hitRangeTarget = en;
                                        }
                                    }
                                }
                            } catch {}

                            // No targetOffset is recorded for range targets, so while attached the
                            // hook stays where it stopped instead of following the target.
                            if (hitInRange) {
                                hit = null;
                                hitCarryable = null;
                                hitEnemy = null;
                                flying = false;
                                maxDistance = Vector2.Distance(Position, player.Position);
                                state = 2;
                                Position.X += (float)Math.Cos(sprite.Rotation) * 9f;
                                Position.Y += (float)Math.Sin(sprite.Rotation) * 9f;
                                Audio.Play("event:/melberel_grapple_land");
                            }


                            // Carryables and seekers become hitCarryable, which holding right click
                            // pulls toward the player.
                            try {
                                hitCarryable = CollideFirst<TheoCrystal>(Position);
                                if (hitCarryable == null) hitCarryable = CollideFirst<Seeker>(Position);
                                if (hitCarryable == null) hitCarryable = CollideFirst<Glider>(Position);
                            } catch {}

                            // Carryables are checked last, so in the same substep they override
                            // every other kind of target.
                            if (hitCarryable != null) {
                                hit = null;
                                hitEnemy = null;
                                hitInRange = false;
                                flying = false;
                                targetOffset = Position - hitCarryable.Position;
                                maxDistance = Vector2.Distance(Position, player.Position);
                                state = 2;
                                Position.X += (float)Math.Cos(sprite.Rotation) * 9f;
                                Position.Y += (float)Math.Sin(sprite.Rotation) * 9f;
                                Audio.Play("event:/melberel_grapple_land");
                            }
                        }
                    }
                    yield return null;
                }
                // A miss, where the range runs out with nothing hit, leaves state at 1, so the
                // hook snaps back to its held position.
                if (state == 1) {
                    state = 0;
                    Position = player.Position;
                    Position.Y -= 7;
                }
            }
            // Any exception in the attached step skips the rest of this frame's step.
            try {
                if (state == 2 && player != null) {
                    // A cutscene sets state to 0, but the rest of this frame's attached step still
                    // runs.
                    if (level.InCutscene)
                        state = 0;

                    if (glider != null) {
                        glider.Position = player.Position + new Vector2(0, -10);
                        Position = glider.Position;
                        // Release test: with the toggle setting off, not holding left click
                        // releases. With it on, a fresh left press releases.
                        if (!(MInput.Mouse.CheckLeftButton || WeaponryAPIModule.Settings.LeftClickAlternative || MelbeRelModule.Settings.GrappleUseToggle) || (MInput.Mouse.PressedLeftButton || WeaponryAPIModule.Settings.LeftClickAlternative.Pressed) && MelbeRelModule.Settings.GrappleUseToggle) {
                            glider = null;
                            state = 0;
                            player.Sprite.Play("held");
                        }
                    } else {
                        if (hit != null) {
                            Position = hit.Position + targetOffset;
                            // Anchors let go once the hook, measured 10 units above its position,
                            // comes within 24 units of the player.
                            if (hit is GrappleHookPoint && Vector2.Distance(new Vector2(Position.X, Position.Y - 10), player.Position) <= 24f) {
                                state = 0;
                            }
                        } else {
                            if (hitEnemy != null) {
                                Position = hitEnemy.Position + targetOffset;
                                if ((MInput.Mouse.CheckRightButton || WeaponryAPIModule.Settings.RightClickAlternative)) {
                                    // The lerp factor is 20·dt clamped to [0, 1], which is 1/3 at
                                    // 60 fps. A player 60 units away is moved 20 units this frame,
                                    // through MoveH and MoveV so solids still block the movement.
                                    Vector2 pullStep = Vector2.Lerp(player.Position, Position, MathHelper.Clamp(20f * Engine.DeltaTime, 0f, 1f)) - player.Position;
                                    player.MoveH(pullStep.X);
                                    player.MoveV(pullStep.Y);
                                }
                            } else if (hitCarryable != null) {
                                // At 60 fps the factor 8·dt is about 0.13 of the remaining gap per
                                // frame. The hook is then put back at the carryable's offset.
                                if (MInput.Mouse.CheckRightButton || WeaponryAPIModule.Settings.RightClickAlternative)
                                    hitCarryable.Position = Vector2.Lerp(hitCarryable.Position, player.Position, MathHelper.Clamp(8f * Engine.DeltaTime, 0f, 1f));
                                Position = hitCarryable.Position + targetOffset;
                            } else if (hitInRange) {
                                if ((MInput.Mouse.CheckRightButton || WeaponryAPIModule.Settings.RightClickAlternative)) {
                                    Vector2 pullStep = Vector2.Lerp(player.Position, Position, MathHelper.Clamp(20f * Engine.DeltaTime, 0f, 1f)) - player.Position;
                                    player.MoveH(pullStep.X);
                                    player.MoveV(pullStep.Y);
                                }
                            }
                            // Enemy, carryable and range attachments end once the hook, measured
                            // 10 units up, is within 8 units of the player.
                            if (Vector2.Distance(new Vector2(Position.X, Position.Y - 10), player.Position) <= 8f) {
                                state = 0;
                            }
                        }
                        // On release, holding jump multiplies horizontal speed by 1 + 0.2·dt·60,
                        // which is 1.2 at 60 fps. A speed above 20 then gets another factor of
                        // 1.1, so 100 becomes 120 and then 132.
                        if (!(MInput.Mouse.CheckLeftButton || WeaponryAPIModule.Settings.LeftClickAlternative || MelbeRelModule.Settings.GrappleUseToggle) || (MInput.Mouse.PressedLeftButton || WeaponryAPIModule.Settings.LeftClickAlternative.Pressed) && MelbeRelModule.Settings.GrappleUseToggle) {
                            if (Input.Jump && player != null) {
                                player.Speed.X *= 0.2f * Engine.DeltaTime * 60f + 1f;
                            }

                            state = 0;
                            if (Math.Abs(player.Speed.X) > 20f)
                                player.Speed.X *= 0.1f * Engine.DeltaTime * 60f + 1f;
                        }

                        // While falling, horizontal speed grows by 0.1 per frame in its current
                        // direction, which extends the swing. Sign(0) adds nothing when the player
                        // has no horizontal speed.
                        if (player.Speed.Y > 0.0f) {
                            player.Speed.X += Math.Sign(player.Speed.X) * 0.1f;
                        }

                        // Reeling in only works for terrain hits. It shortens the rope by 4 units
                        // per frame at 60 fps, with a floor of 1.
                        if ((MInput.Mouse.CheckRightButton || WeaponryAPIModule.Settings.RightClickAlternative) && hit != null) {
                            maxDistance -= 4 * Engine.DeltaTime * 60f;
                            if (maxDistance < 1f) maxDistance = 1f; 
                        }
                        Vector2 hookToPlayer = player.Position - Position;  
                        float dist = hookToPlayer.Length();
                        // Within 28 units of an Enemy with right click held, the hook deals 10
                        // melee damage and detaches.
                        if (dist < 28 && hitEnemy is Enemy enemy && (MInput.Mouse.CheckRightButton || WeaponryAPIModule.Settings.RightClickAlternative)) {
                            enemy.Damage(this, 10, WeaponryAPI.Enemy.DamageType.Melee);
                            state = 0;
                        }
                        // ropeDirection points from the hook to the player, so subtracting it
                        // pulls the player back toward the hook. At 60 fps the pull is 40 per
                        // frame, or 100 if the player is nearly still with right click held. Speed
                        // is then divided by 1.03, so a fall at (0,160) directly below the hook
                        // becomes (0,120) and then about (0,116.5).
                        if (dist > maxDistance) {
                            Vector2 ropeDirection = Calc.SafeNormalize(hookToPlayer);
                            if (Math.Abs(player.Speed.X) + Math.Abs(player.Speed.Y) < 6f && (MInput.Mouse.CheckRightButton || WeaponryAPIModule.Settings.RightClickAlternative)) {
                                player.Speed -= ropeDirection * 100f * Engine.DeltaTime * 60f;
                            } else {
                                player.Speed -= ropeDirection * 40f * Engine.DeltaTime * 60f;
                            }
                            player.Speed /= 0.03f * Engine.DeltaTime * 60f + 1f;
                        }
                        // Fully reeled in and within 20 units, the hook releases with the same 1.1
                        // horizontal boost. Enemies are left out because they end through damage
                        // instead.
                        if (maxDistance <= 1f && dist < 20f && hitEnemy is not Enemy) {
                            state = 0;
                            if (Math.Abs(player.Speed.X) > 20f)
                                player.Speed.X *= 0.1f * Engine.DeltaTime * 60f + 1f;
                        }
                    }
                    // References to entities that have left the scene are dropped. When none
                    // remain, the hook returns to the held state.
                    if (hit != null && !Scene.Entities.Contains(hit))
                        hit = null;
                    if (hitEnemy != null && !Scene.Entities.Contains(hitEnemy))
                        hitEnemy = null;
                    if (hitCarryable != null && !Scene.Entities.Contains(hitCarryable))
                        hitCarryable = null;
                    if (hitRangeTarget != null && !Scene.Entities.Contains(hitRangeTarget))
                        hitRangeTarget = null;
                    if (hit == null && hitEnemy == null && hitCarryable == null && hitRangeTarget == null) {
                        state = 0;
                    }
                }
            } catch {}
            yield return null;
        }
    }
    public override void Render() {
        Player player = Scene.Tracker.GetEntity<Player>();
        if (player != null) {
            if (state != 0) {
                // An inactive hook that is not held is reset to held while rendering, but the rope
                // is still drawn this frame.
                if (!Active) {
                    state = 0;
                }
                if (player != null) {
                    // Four black lines, each shifted one pixel around a white centre line, outline
                    // the rope that runs from the hook to 7 units above the player's position.
                    Draw.Line(new Vector2(Position.X, Position.Y + 1f), new Vector2(player.Position.X, player.Position.Y - 6f), Color.Black);
                    Draw.Line(new Vector2(Position.X, Position.Y - 1), new Vector2(player.Position.X, player.Position.Y - 8f), Color.Black);
                    Draw.Line(new Vector2(Position.X + 1f, Position.Y), new Vector2(player.Position.X + 1f, player.Position.Y - 7f), Color.Black);
                    Draw.Line(new Vector2(Position.X - 1, Position.Y), new Vector2(player.Position.X - 1f, player.Position.Y - 7f), Color.Black);
                    Draw.Line(Position, new Vector2(player.Position.X, player.Position.Y - 7f), Color.White);
                }
            }
            if (Active) {
                if (state == 0) {
                    // The held hook is drawn at 0.75 scale, 3 units lower and 3 units toward the
                    // side the player is facing.
                    sprite.Scale.X = 0.75f;
                    sprite.Scale.Y = 0.75f;
                } else {
                    sprite.Scale.X = 1f;
                    sprite.Scale.Y = 1f;
                }
                sprite.Position = Position;
                sprite.Position.Y += 3;
                if (state == 0) {
                    if (player.Facing == Facings.Right) {
                        sprite.Position.X += 3;
                    } else {
                        sprite.Position.X -= 3;
                    }
                }
                sprite.DrawOutline();
                sprite.Render();
            }
        }
    }
}
